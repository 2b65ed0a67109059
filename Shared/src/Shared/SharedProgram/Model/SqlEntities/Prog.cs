using SQLite;

namespace Shared.Model.SqlEntities
{
    // The review progress of one character or word (table PROG), linked by K.PROG / W.PROG.
    // CLOUDUNID: "k" + kana, "w" + word, kanji + "|" + kana, or a Gram unid ending in _W (word) or _S (sentence).
    [Table("PROG")]
    public class Prog : ISqlEntity
    {
        [PrimaryKey, AutoIncrement]
        public int id { get; set; }
        public string CLOUDUNID { get; set; }
        public int LEVEL_NUM { get; set; }

        public int ETOK_LEVEL { get; set; }
        public int ETOK_CRAM { get; set; }
        /// <summary>
        /// ETOK, KTOE, GRAM and KJTOKE each keep their own LEVEL, CRAM, NEXTR and PASS columns;
        /// only ETOK and KTOE also have a DIRTY column.
        /// </summary>
        public DateTime ETOK_NEXTR { get; set; }
        public DateTime ETOK_PASS { get; set; }
        public int ETOK_DIRTY { get; set; }

        public int KTOE_LEVEL { get; set; }
        public int KTOE_CRAM { get; set; }
        public DateTime KTOE_NEXTR { get; set; }
        public DateTime KTOE_PASS { get; set; }
        public int KTOE_DIRTY { get; set; }

        public int GRAM_LEVEL { get; set; }
        public int GRAM_CRAM { get; set; }
        public DateTime GRAM_NEXTR { get; set; }
        public DateTime GRAM_PASS { get; set; }

        public int KJTOKE_LEVEL { get; set; }
        public int KJTOKE_CRAM { get; set; }
        public DateTime KJTOKE_NEXTR { get; set; }
        public DateTime KJTOKE_PASS { get; set; }

        public DateTime LASTMODIFIED { get; set; }
        public int LEARNED { get; set; }
        public int NEEDSR { get; set; }
        public int ORDR { get; set; }
        public int TEMPR { get; set; }
        public int WRITINGAVAILABLE { get; set; }
        public bool SYNCEDWITHCLOUD { get; set; }

        /// <summary>
        /// Works out the kind of item from CLOUDUNID alone. The checks run in order and the first
        /// match wins, so an _S unid is gram even if it also contains "|".
        /// </summary>
        public ProgType GetProgType()
        {
            // A null unid is treated as empty and falls through to voc.
            var unid = CLOUDUNID ?? "";
            if (unid.EndsWith("_S"))
            {
                return ProgType.gram;
            }
            // A kana unid is "k" plus one or two chars, so its length is 2 or 3; a longer unid
            // that starts with k is not kana.
            if (unid.StartsWith("k") && (unid.Length == 2 || unid.Length == 3))
            {
                return ProgType.kana;
            }
            // This runs after the kana test, so a short unid such as "k|" still counts as kana.
            if (unid.Contains("|"))
            {
                return ProgType.kj;
            }
            // Everything else is voc, including "w" words and Gram unids ending in _W.
            return ProgType.voc;
        }
    }
}
