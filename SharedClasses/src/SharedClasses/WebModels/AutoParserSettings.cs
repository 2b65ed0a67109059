namespace WebModels
{
    public class AutoParserSettings
    {
        public string CurrentTitle { get; set; }
        public string CurrentData { get; set; }
        public string OriginalData { get; set; }
    }
}
