using SQLite;

namespace Shared.Model.SqlEntities
{
    // A level (table L).  The lessons (G) of a level have G.l == pk.
    public class L : ISqlEntity
    {
        /// <summary>
        /// pk is filled by SQLite on insert; id is a plain column that the database does not
        /// assign.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int pk { get; set; }
        public int id { get; set; }
        public int tier { get; set; }
        /// <summary>
        /// LevelRowData orders and colours levels by sortOrder, or by id when
        /// Global.Singleton.IsJ3LegacyData() is true.
        /// </summary>
        public int sortOrder { get; set; }
        public string title { get; set; }
        public string detailTitle { get; set; }
        public string lvlDetailTitle { get; set; }
        public string iconChar { get; set; }
        /// <summary>
        /// A value of "kanji" selects the kanji font for the icon; any other value, including null,
        /// selects the kana font.
        /// </summary>
        public string iconCharFontType { get; set; }
    }
}
