namespace SharedClasses
{
    public class ReadingElement
    {
        public string Reading;
        public int Frequency;
        public bool NoKanji;
        public List<string> Informations = new List<string>();
        public List<string> Notes = new List<string>();
        public List<string> SpecificKanjiReadings = new List<string>();
    }
}
