namespace WebModels
{
    public class User
    {
        public string GUID { get; set; }
    }
}
