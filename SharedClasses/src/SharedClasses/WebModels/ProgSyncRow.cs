namespace WebModels
{
    // One PROG row: the columns the server reasons about, and the whole row as JSON in Data.
    public class ProgSyncRow
    {
        public string CLOUDUNID { get; set; }
        public DateTime LASTMODIFIED { get; set; }
        public int ETOK_LEVEL { get; set; }
        public string Data { get; set; }
    }
}
