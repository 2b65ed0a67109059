namespace WebModels
{
    public class WritingData
    {
        public string j { get; set; }
        public string cords { get; set; }
        public string rels { get; set; }
    }
}
