namespace SharedClasses
{
    public class KanjiElement
    {
        public string Kanji;
        public int Frequency;
        public List<string> Informations = new List<string>();
        public List<string> Notes = new List<string>();
    }
}
