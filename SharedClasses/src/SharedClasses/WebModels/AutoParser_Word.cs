namespace WebModels
{
    public class AutoParser_Word
    {
        public int StepID { get; set; }
        public string J { get; set; }
        public string JNorm { get; set; }
        public string Inf { get; set; }
        public string Eng { get; set; }
        public string ConjType { get; set; }
        public string AudioFile { get; set; }
    }
}
