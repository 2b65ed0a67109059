namespace WebModels
{
    public class KanjiFixer_WordQA
    {
        public string Word { get; set; }
        public string QAType { get; set; }
        public string Data1 { get; set; }
        public string Data2 { get; set; }
        public string Data3 { get; set; }
    }
}
