using SQLite;

namespace Shared.Model.SqlEntities
{
    // The app's settings: the one row of table SETTINGS (changed with UPDATE SETTINGS SET ...).
    public class SETTINGS : ISqlEntity
    {
        [PrimaryKey, AutoIncrement]
        public int id { get; set; }
        /// <summary>
        /// Flags and counters here are int columns, not bool.
        /// </summary>
        public int ADMINMODE { get; set; }
        public int ADSPURCHASESCREENSHOWN { get; set; }
        public int APPLEPENCILMODE { get; set; }
        public int AUDIOSPEED { get; set; }
        public int COLORSCHEME { get; set; }
        public int FIRSTLESSONCOMPLETED { get; set; }
        public int FIRSTLOAD { get; set; }
        public int HANGULETOKANSWERFORMAT { get; set; }
        public int HANGULKTOEANSWERFORMAT { get; set; }
        public int J6MIGRATIONNUM { get; set; }
        public int KANAQUESTIONCOUNT { get; set; }
        /// <summary>
        /// The numbered columns are fixed. An eleventh LVLDESCSHOWNCOUNT or PURCH value would need
        /// a new property and a new column.
        /// </summary>
        public int LVLDESCSHOWNCOUNT1 { get; set; }
        public int LVLDESCSHOWNCOUNT2 { get; set; }
        public int LVLDESCSHOWNCOUNT3 { get; set; }
        public int LVLDESCSHOWNCOUNT4 { get; set; }
        public int LVLDESCSHOWNCOUNT5 { get; set; }
        public int LVLDESCSHOWNCOUNT6 { get; set; }
        public int LVLDESCSHOWNCOUNT7 { get; set; }
        public int LVLDESCSHOWNCOUNT8 { get; set; }
        public int LVLDESCSHOWNCOUNT9 { get; set; }
        public int LVLDESCSHOWNCOUNT10 { get; set; }
        public int MAINFONT { get; set; }
        public int MONETIZATIONTYPEINDEX { get; set; }
        public int PURCH1 { get; set; }
        public int PURCH2 { get; set; }
        public int PURCH3 { get; set; }
        public int PURCH4 { get; set; }
        public int PURCH5 { get; set; }
        public int PURCH6 { get; set; }
        public int PURCH7 { get; set; }
        public int PURCH8 { get; set; }
        public int PURCH9 { get; set; }
        public int PURCH10 { get; set; }
        public int RATEMESHOWN { get; set; }
        /// <summary>
        /// sqlite-net maps each property name to the column of the same name, so renaming a
        /// property points it at a different column.
        /// </summary>
        public int ServerSyncVersion { get; set; }
        public int VIBRATEONWRONG { get; set; }
        public int VOICEGENDER { get; set; }
        public int WORDQUESTIONCOUNT { get; set; }
        public int WRITING { get; set; }
        public int WRITINGDAKUTEN { get; set; }
        public string InstalledVersion { get; set; }
        public string SERVERUNIQUEID { get; set; }
        public string USERID { get; set; }
        public string iCloudUnid { get; set; }
    }
}
