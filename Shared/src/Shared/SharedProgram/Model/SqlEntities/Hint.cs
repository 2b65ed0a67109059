using SQLite;

namespace Shared.Model.SqlEntities
{
    // A hint page shown with a lesson (table Hint).
    public class Hint : ISqlEntity
    {
        /// <summary>
        /// Here id itself is the autoincrement key, unlike G, K, L and W, which keep a separate id
        /// column.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int id { get; set; }
        public int SortOrder { get; set; }
        public int Level { get; set; }
        public int Lesson { get; set; }
        public string Title { get; set; }
        public string Data { get; set; }
        public string AudioFile { get; set; }
    }
}
