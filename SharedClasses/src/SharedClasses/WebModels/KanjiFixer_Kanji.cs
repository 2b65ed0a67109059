namespace WebModels
{
    public class KanjiFixer_Kanji
    {
        public string Kj { get; set; }
        public string Ons { get; set; }
        public string Kuns { get; set; }
        public string Jukujikun { get; set; }
        public string Cords { get; set; }
        public string Rels { get; set; }
        public int QALevel { get; set; }
        public int LevelsVerified { get; set; }
        public int RelsVerified { get; set; }
        public int StrokeOrderVerified { get; set; }
        public int WritingVerified { get; set; }
    }
}
