namespace WebModels
{
    public class AutoParser_ParsedSent
    {
        public int StepID { get; set; }
        public string Js { get; set; }
        public string Engs { get; set; }
        public string DeepEng { get; set; }
        public string AudioFile { get; set; }
    }
}
