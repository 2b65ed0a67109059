/*
 * Defines the SQLite-mapped W row, which meets ISqlEntity through its id property, alongside the
 * ProgType and N1QuestionType enums.
 */
using Shared.PlatformSpecificInterfaces;
using System.Text.Json.Nodes;
using SQLite;

namespace Shared.Model.SqlEntities
{
    public enum ProgType
    {
        voc,
        gram,
        conj,
        kj,
        kana,
        japanese,
        english
    }

    // A word (table W).  KShow is the kana shown for the word.
    public class W : ISqlEntity
    {
        /// <summary>
        /// PK is the database key, generated on insert; id is a separate column that satisfies
        /// ISqlEntity.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int PK { get; set; }
        public int id { get; set; }
        public string J { get; set; }
        public string K { get; set; }
        public string KJ { get; set; }
        public string ENG { get; set; }
        public string AUDIOFILE { get; set; }
        public int FIRSTSINGLEKJ { get; set; }
        public int G { get; set; }
        public int HINTID { get; set; }
        public int PROG { get; set; }
        public string CORDS { get; set; }
        public string RELS { get; set; }
        public string SUBTYPE { get; set; }
        public int SORTORDER { get; set; }

        /// <summary>
        /// Ignore keeps KShow out of the table mapping, so it is read from K and never stored.
        /// </summary>
        [Ignore]
        public string KShow => K;
    }
}

namespace Shared.Model
{
    public enum N1QuestionType
    {
        Word,
        Sent
    }
}
