namespace WebModels
{
    // The progress exchange: the device's changed PROG rows go up with the last server version it has seen;
    // the rows changed on the server after that version come back with the new version
    // (version 0 back for a version the server never gave this user: the device sends everything again).
    public class ProgSync
    {
        public int ServerSyncVersion { get; set; }
        public List<ProgSyncRow> Progs { get; set; }
    }
}
