namespace WebModels
{
    public class JParserSettings
    {
        public string CurrentTitle { get; set; }
        public string CurrentData { get; set; }
    }
}
