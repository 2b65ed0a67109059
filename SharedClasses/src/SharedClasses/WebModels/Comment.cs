namespace WebModels
{
    public class Comment
    {
        public string addr { get; set; }
        public string msg { get; set; }
        public string appID { get; set; }
    }
}
