namespace WebModels
{
    public class KanjiFixer_Jisho
    {
        public int JishoId { get; set; }
        public int Freq { get; set; }
        public string Kj_BBSV { get; set; }
        public string K_BBSV { get; set; }
        public string MyAdd_Eng { get; set; }
        public string MyAdd_Type { get; set; }
        public string JSON { get; set; }
    }
}
