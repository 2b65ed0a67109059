namespace SharedClasses
{
    public class Sense
    {
        public List<string> POS = new List<string>();
        public List<string> Glosses = new List<string>();
        public List<string> XREF = new List<string>();
        public List<string> Antonyms = new List<string>();
        public List<string> Dialects = new List<string>();
        public List<string> Fields = new List<string>();
        public List<string> Misc = new List<string>();
        public List<string> RestrictedToKj = new List<string>();
        public List<string> RestrictedToReading = new List<string>();
        public List<string> Waseis = new List<string>();
        public string Info;
    }
}
