using SQLite;

namespace Shared.Model.SqlEntities
{
    // A kana/hangul character (table K).
    public class K : ISqlEntity
    {
        /// <summary>
        /// PK is filled by SQLite on insert; id is a plain column that the database does not
        /// assign.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int PK { get; set; }
        public int id { get; set; }
        public string J { get; set; }
        public string E { get; set; }
        public int G { get; set; }
        public int PROG { get; set; }
        public int HINTID { get; set; }
        public int SORTORDER { get; set; }
        /// <summary>
        /// ISHIRA and HASDIACRITS are stored as int columns, not bool.
        /// </summary>
        public int ISHIRA { get; set; }
        public int HASDIACRITS { get; set; }
        public string CORDS { get; set; }
        public string RELS { get; set; }
        public string SUBCHARS { get; set; }
        public string PRONUNGUIDE { get; set; }
    }
}
