using SQLite;

namespace Shared.Model.SqlEntities
{
    // A group of characters or words: one lesson (table G).
    public class G : ISqlEntity
    {
        /// <summary>
        /// pk is filled by SQLite on insert; id is a plain column that the database does not
        /// assign.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int pk { get; set; }
        public int id { get; set; }
        public int l { get; set; }
        public int sortOrder { get; set; }
        public string title { get; set; }
        public string detailTitle { get; set; }
        public string gType { get; set; }
        public string iconChar { get; set; }

        // Shown on the lesson screen; not stored.
        [Ignore]
        public Color circleColor { get; set; }
        [Ignore]
        public Color statusColor { get; set; }
        [Ignore]
        public string status { get; set; }
    }
}
