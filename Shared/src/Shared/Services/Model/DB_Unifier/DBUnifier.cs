/*
 * Brings an existing SQLite database to one shared schema and data layout, and runs only while the
 * database still shows an older shape. Unify checks for a ZSETTINGS table or, failing that, for
 * SETTINGS lacking the J6MIGRATIONNUM column. It then runs its steps in a fixed order: a table
 * drop for the Gram build, creating Hint if absent, RemoveZsFromTable on each table, adding
 * columns to SETTINGS, Hint, PROG, G, K and W, and data fixes for the Korean or Kanji build chosen
 * by Global flags. All work goes through the static DB helper, and any exception reaching Unify is
 * swallowed, which ends the remaining steps silently.
 */
using System;
using System.Threading.Tasks;
using Shared.Extensions;
using Shared.Helpers;
using System.Linq;
using System.Collections.Generic;
using Shared.Model.SqlEntities;

namespace Shared.Model.DB_Unifier
{
    /// <summary>
    /// Holds no state of its own: everything it reads or changes lives in the database behind DB
    /// and in the Global build flags.
    /// </summary>
    public static class DBUnifier
    {
        /// <summary>
        /// Entry point. The returned task completes normally even when a step throws, so callers
        /// cannot tell a full migration from a partial one.
        /// </summary>
        public static async Task Unify()
        {
            try
            {
                // es becomes true when ZSETTINGS exists. Otherwise it becomes true only when
                // SETTINGS has no J6MIGRATIONNUM column. Example: a database with
                // SETTINGS.J6MIGRATIONNUM and no ZSETTINGS gives false twice, and nothing runs.
                var es = await DB.TableExistsAsync("ZSETTINGS").ConfigureAwait(false);
                if (!es) es = !await DB.ColumnExists("SETTINGS", "J6MIGRATIONNUM").ConfigureAwait(false);

                if (es)
                {
                    // The order matters. Hint is created before UnifyTable_Hints adds columns to
                    // it. The column steps name tables without a Z, so RemoveZsFromTables runs
                    // before them. The Korean and Kanji steps come last because they write to
                    // columns added above: G.GType, K.HINTID, K.SUBCHARS and PROG.CLOUDUNID.
                    await UnifyGramBefore().ConfigureAwait(false);
                    await AddMissingTables().ConfigureAwait(false);
                    await RemoveZsFromTables().ConfigureAwait(false);
                    await UnifyTable_Settings().ConfigureAwait(false);
                    await UnifyTable_Hints().ConfigureAwait(false);
                    // UnifyTable_Prog has no try/catch of its own. An exception there jumps
                    // straight to the catch below and skips G, K, W and both language steps.
                    await UnifyTable_Prog().ConfigureAwait(false);
                    await UnifyTable_G().ConfigureAwait(false);
                    await UnifyTable_K().ConfigureAwait(false);
                    await UnifyTable_Words().ConfigureAwait(false);
                    await UnifyKorean().ConfigureAwait(false);
                    await UnifyKanji().ConfigureAwait(false);
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Runs only in the Kanji build. It marks every group in G as a word group. Then, for each
        /// group, it takes each word's progress row and passes it to DB.SetProgressLevel together
        /// with the group's pk. Words whose PROG lookup returns null are skipped.
        /// </summary>
        private static async Task UnifyKanji()
        {
            if (!Global.IsKanji) return;
            // Overwrites gType on every row of G, not only on rows where it is empty.
            await DB.ExecuteAsync("Update G set gType = 'word'");
            // List.ForEach takes a synchronous delegate, so each DB call inside is blocked on with
            // GetAwaiter().GetResult(). Wrapping the loop in Task.Run puts that blocking on a
            // thread-pool thread instead of the caller's thread. An exception inside still
            // surfaces through the awaited task.
            await Task.Run(async () =>
            {
                var groups = await DB.GetAllGroups();
                groups.ForEach(g =>
                {
                    DB.GetWords(g.pk).GetAwaiter().GetResult().ForEach(w =>
                    {
                        var p = DB.GetProg(w.PROG).GetAwaiter().GetResult();
                        if (p != null) DB.SetProgressLevel(p, g.pk).GetAwaiter().GetResult();
                    });
                });
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Runs only in the Korean build. In order, it fixes level sort orders and descriptions,
        /// and copies PK into id for G. It adds a writing-lesson hint and links it to one kana,
        /// sets the kana question count, and stores sub-characters for each kana. Finally it marks
        /// groups as kana, sets progress levels, fills PROG.CLOUDUNID, and records J6 migration
        /// number 1.
        /// </summary>
        private static async Task UnifyKorean()
        {
            if (!Global.IsKorean) return;
            // Loaded once and shared by the helpers below. They change the matching L objects in
            // place and save each one through DB.UpdateAsync.
            List<L> levels = await DB.GetLevels();

            // Titles must match exactly. A level that is missing is skipped with no error, so on a
            // database without "Level 3" only the first two are updated.
            await VerifyLevelHasSortOrder(levels, "Level 1", 1);
            await VerifyLevelHasSortOrder(levels, "Level 2", 2);
            await VerifyLevelHasSortOrder(levels, "Level 3", 3);

            await VerifyLevelHasDescription(levels, "Level 1", "In this level, you will learn to read and write the most basic type of Korean characters, which include one vowel and one consonant.");
            await VerifyLevelHasDescription(levels, "Level 2", "In this level, you will learn to read and write characters that include a double consonant or a double vowel.");
            await VerifyLevelHasDescription(levels, "Level 3", "In this level, you will learn to read and write characters that include a final consonant.  Consonants have different pronunciations when used as the final character.");

            await SetIdFromPK("G").ConfigureAwait(false);

            // The same hintId is given to AddHint and to AddHintToKana, so the kana row's HINTID
            // points at the hint row inserted here.
            var hintId = 1;
            await DB.AddHint(hintId, "", 10001, 1, 1, "Writing Lessons",
                "g1|n|ph..40|n|h90..i1_WritingLessons.png|n||n|d..Each new character has a writing lesson.\n\nDraw each stroke from the 「green」 to the {red} dots.\n\nThe writing lessons are optional and can be turned off in the settings menu.").ConfigureAwait(false);
            await AddHintToKana("이", hintId).ConfigureAwait(false);

            // KANAQUESTIONCOUNT exists by now because UnifyTable_Settings added it earlier in
            // Unify.
            await DB.UpdateSettingToNumericValue("KANAQUESTIONCOUNT", "3").ConfigureAwait(false);

            var kana = await DB.GetKanas().ConfigureAwait(false);
            kana.ForEach(k =>
            {
                // HangulBuilder computes the sub-characters of the kana's J text. HangulHelper
                // then stores them, using that same J text to pick the kana.
                var subChars = Shared.Helpers.HangulBuilder.CharsForSyllable(k.J);
                HangulHelper.AddSubCharsToKana(k.J, subChars).GetAwaiter().GetResult();
            });

            // From here on, every group is a kana group, which replaces whatever gType the rows
            // held before.
            await DB.ExecuteAsync("Update G set gType = 'kana'");

            var groups = await DB.GetAllGroups();
            groups.ForEach(g =>
            {
                DB.GetKanas(g.id).GetAwaiter().GetResult().ForEach(k =>
                {
                    var p = DB.GetProg(k.PROG).GetAwaiter().GetResult();
                    if (p != null) DB.SetProgressLevel(p, g.pk).GetAwaiter().GetResult();
                });
            });

            kana.ForEach(o =>
            {
                var p = DB.GetProg(o.PROG).GetAwaiter().GetResult();
                // Builds CLOUDUNID as 'k' followed by J. Single quotes are doubled so the text
                // stays one SQL literal: J x'y becomes 'kx''y', stored as kx'y. A null J gives an
                // empty interpolation, so the stored value is just k. Kanas without a progress row
                // are skipped.
                if (p != null) DB.ExecuteAsync($"Update Prog set CLOUDUNID = 'k{o.J?.Replace("'", "''")}' WHERE id = {p.id}").GetAwaiter().GetResult();
            });

            // Written last, so migration number 1 is recorded only if every earlier Korean step
            // finished without throwing.
            await DB.SetJ6MigrationNum(1);
        }

        /// <summary>
        /// Runs only in the Gram build. It drops ThreeS before any other step touches the tables.
        /// </summary>
        private static async Task UnifyGramBefore()
        {
            if (!Global.IsGram) return;
            await DB.DropTable("ThreeS").ConfigureAwait(false);
        }

        /// <summary>
        /// Creates Hint only when it is absent and leaves an existing Hint as it is. The created
        /// table has no id column; UnifyTable_Hints adds id, along with any other missing columns,
        /// later in Unify.
        /// </summary>
        private static async Task AddMissingTables()
        {
            var tableExists = await DB.TableExistsAsync("Hint").ConfigureAwait(false);
            if (!tableExists)
            {
                await DB.AddTable("Hint", "SortOrder INTEGER, Level Integer, Lesson Integer, Title VARCHAR, Data TEXT, AudioFile TEXT", false).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Adds the progress columns, clears negative values from the pass, next-review and
        /// last-modified columns, and then declares those columns DATETIME. The clearing runs
        /// before the type change so the converted columns carry no negative values.
        /// </summary>
        private static async Task UnifyTable_Prog()
        {
            await DB.AddColumnToTable("PROG", "ETOK_CRAM", SqliteColumnType.INTEGER).ConfigureAwait(false);
            await DB.AddColumnToTable("PROG", "ETOK_LEVEL", SqliteColumnType.INTEGER).ConfigureAwait(false);
            await DB.AddColumnToTable("PROG", "ETOK_NEXTR", SqliteColumnType.INTEGER).ConfigureAwait(false);
            await DB.AddColumnToTable("PROG", "ETOK_PASS", SqliteColumnType.INTEGER).ConfigureAwait(false);
            await DB.AddColumnToTable("PROG", "ETOK_DIRTY", SqliteColumnType.INTEGER).ConfigureAwait(false);
            await DB.AddColumnToTable("PROG", "KTOE_CRAM", SqliteColumnType.INTEGER).ConfigureAwait(false);
            await DB.AddColumnToTable("PROG", "KTOE_LEVEL", SqliteColumnType.INTEGER).ConfigureAwait(false);
            await DB.AddColumnToTable("PROG", "KTOE_NEXTR", SqliteColumnType.INTEGER).ConfigureAwait(false);
            await DB.AddColumnToTable("PROG", "KTOE_PASS", SqliteColumnType.INTEGER).ConfigureAwait(false);
            await DB.AddColumnToTable("PROG", "KTOE_DIRTY", SqliteColumnType.INTEGER).ConfigureAwait(false);
            await DB.AddColumnToTable("PROG", "CLOUDUNID", SqliteColumnType.TEXT).ConfigureAwait(false);
            await DB.AddColumnToTable("PROG", "LEVEL_NUM", SqliteColumnType.INTEGER).ConfigureAwait(false);
            await DB.AddColumnToTable("PROG", "GRAM_CRAM", SqliteColumnType.INTEGER).ConfigureAwait(false);
            await DB.AddColumnToTable("PROG", "GRAM_LEVEL", SqliteColumnType.INTEGER).ConfigureAwait(false);
            await DB.AddColumnToTable("PROG", "GRAM_NEXTR", SqliteColumnType.INTEGER).ConfigureAwait(false);
            await DB.AddColumnToTable("PROG", "GRAM_PASS", SqliteColumnType.INTEGER).ConfigureAwait(false);
            await DB.AddColumnToTable("PROG", "KJTOKE_CRAM", SqliteColumnType.INTEGER).ConfigureAwait(false);
            await DB.AddColumnToTable("PROG", "KJTOKE_LEVEL", SqliteColumnType.INTEGER).ConfigureAwait(false);
            await DB.AddColumnToTable("PROG", "KJTOKE_NEXTR", SqliteColumnType.INTEGER).ConfigureAwait(false);
            await DB.AddColumnToTable("PROG", "KJTOKE_PASS", SqliteColumnType.INTEGER).ConfigureAwait(false);
            await DB.AddColumnToTable("PROG", "LEARNED", SqliteColumnType.INTEGER).ConfigureAwait(false);
            await DB.AddColumnToTable("PROG", "NEEDSR", SqliteColumnType.INTEGER).ConfigureAwait(false);
            await DB.AddColumnToTable("PROG", "ORDR", SqliteColumnType.INTEGER).ConfigureAwait(false);
            await DB.AddColumnToTable("PROG", "SYNCEDWITHCLOUD", SqliteColumnType.INTEGER).ConfigureAwait(false);
            await DB.AddColumnToTable("PROG", "TEMPR", SqliteColumnType.INTEGER).ConfigureAwait(false);
            await DB.AddColumnToTable("PROG", "WRITINGAVAILABLE", SqliteColumnType.INTEGER).ConfigureAwait(false);
            await DB.AddColumnToTable("PROG", "PN", SqliteColumnType.INTEGER).ConfigureAwait(false);
            await DB.AddColumnToTable("PROG", "LASTMODIFIED", SqliteColumnType.INTEGER).ConfigureAwait(false);

            // Each call covers one column. The PASS, NEXTR and LASTMODIFIED columns cleared here
            // are the same nine whose type is changed below.
            await DB.SetNegDateTimesToNull("PROG", "ETOK_PASS").ConfigureAwait(false);
            await DB.SetNegDateTimesToNull("PROG", "KTOE_PASS").ConfigureAwait(false);
            await DB.SetNegDateTimesToNull("PROG", "KJTOKE_PASS").ConfigureAwait(false);
            await DB.SetNegDateTimesToNull("PROG", "GRAM_PASS").ConfigureAwait(false);

            await DB.SetNegDateTimesToNull("PROG", "ETOK_NEXTR").ConfigureAwait(false);
            await DB.SetNegDateTimesToNull("PROG", "KTOE_NEXTR").ConfigureAwait(false);
            await DB.SetNegDateTimesToNull("PROG", "KJTOKE_NEXTR").ConfigureAwait(false);
            await DB.SetNegDateTimesToNull("PROG", "GRAM_NEXTR").ConfigureAwait(false);

            await DB.SetNegDateTimesToNull("PROG", "LASTMODIFIED").ConfigureAwait(false);

            // ModifyColumnType takes the type as a plain SQL type name rather than a
            // SqliteColumnType value.
            await DB.ModifyColumnType("PROG", "ETOK_PASS", "DATETIME");
            await DB.ModifyColumnType("PROG", "ETOK_NEXTR", "DATETIME");
            await DB.ModifyColumnType("PROG", "KTOE_PASS", "DATETIME");
            await DB.ModifyColumnType("PROG", "KTOE_NEXTR", "DATETIME");
            await DB.ModifyColumnType("PROG", "KJTOKE_PASS", "DATETIME");
            await DB.ModifyColumnType("PROG", "KJTOKE_NEXTR", "DATETIME");
            await DB.ModifyColumnType("PROG", "GRAM_PASS", "DATETIME");
            await DB.ModifyColumnType("PROG", "GRAM_NEXTR", "DATETIME");
            await DB.ModifyColumnType("PROG", "LASTMODIFIED", "DATETIME");
        }
        /// <summary>
        /// Each per-table step has its own try/catch. A failure stops the remaining columns of that
        /// table but not the later steps in Unify. The same pattern holds for Words, G, K and
        /// Settings.
        /// </summary>
        private static async Task UnifyTable_Hints()
        {
            try
            {
                await DB.AddColumnToTable("Hint", "id", SqliteColumnType.INTEGER).ConfigureAwait(false);
                await DB.AddColumnToTable("Hint", "SortOrder", SqliteColumnType.INTEGER).ConfigureAwait(false);
                await DB.AddColumnToTable("Hint", "Level", SqliteColumnType.INTEGER).ConfigureAwait(false);
                await DB.AddColumnToTable("Hint", "Lesson", SqliteColumnType.INTEGER).ConfigureAwait(false);
                await DB.AddColumnToTable("Hint", "Title", SqliteColumnType.TEXT).ConfigureAwait(false);
                await DB.AddColumnToTable("Hint", "Data", SqliteColumnType.TEXT).ConfigureAwait(false);
                await DB.AddColumnToTable("Hint", "AudioFile", SqliteColumnType.TEXT).ConfigureAwait(false);
            }
            catch (Exception) { }
        }
        /// <summary>
        /// Adds id, Hint and HINTID to W. The HINTID column here matches the one added to K.
        /// </summary>
        private static async Task UnifyTable_Words()
        {
            try
            {
                await DB.AddColumnToTable("W", "id", SqliteColumnType.INTEGER).ConfigureAwait(false);
                await DB.AddColumnToTable("W", "Hint", SqliteColumnType.INTEGER).ConfigureAwait(false);
                await DB.AddColumnToTable("W", "HINTID", SqliteColumnType.INTEGER).ConfigureAwait(false);
            }
            catch (Exception) { }
        }
        /// <summary>
        /// GType added here is the column that UnifyKanji and UnifyKorean later fill with 'word' or
        /// 'kana'. SQLite matches column names without regard to case, so gType there reaches it.
        /// </summary>
        private static async Task UnifyTable_G()
        {
            try
            {
                await DB.AddColumnToTable("G", "id", SqliteColumnType.INTEGER).ConfigureAwait(false);
                await DB.AddColumnToTable("G", "NeedsR", SqliteColumnType.INTEGER).ConfigureAwait(false);
                await DB.AddColumnToTable("G", "SortOrder", SqliteColumnType.INTEGER).ConfigureAwait(false);
                await DB.AddColumnToTable("G", "PurchId", SqliteColumnType.INTEGER).ConfigureAwait(false);
                await DB.AddColumnToTable("G", "GR", SqliteColumnType.INTEGER).ConfigureAwait(false);
                await DB.AddColumnToTable("G", "L", SqliteColumnType.INTEGER).ConfigureAwait(false);
                await DB.AddColumnToTable("G", "GType", SqliteColumnType.TEXT).ConfigureAwait(false);
                await DB.AddColumnToTable("G", "DetailTitle", SqliteColumnType.TEXT).ConfigureAwait(false);
                await DB.AddColumnToTable("G", "IconChar", SqliteColumnType.TEXT).ConfigureAwait(false);
                await DB.AddColumnToTable("G", "Note", SqliteColumnType.TEXT).ConfigureAwait(false);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// HINTID and SUBCHARS added here are written later by the Korean step, through
        /// AddHintToKana and HangulHelper.AddSubCharsToKana.
        /// </summary>
        private static async Task UnifyTable_K()
        {
            try
            {
                await DB.AddColumnToTable("K", "id", SqliteColumnType.INTEGER).ConfigureAwait(false);
                await DB.AddColumnToTable("K", "G", SqliteColumnType.INTEGER).ConfigureAwait(false);
                await DB.AddColumnToTable("K", "PROG", SqliteColumnType.INTEGER).ConfigureAwait(false);
                await DB.AddColumnToTable("K", "CORDS", SqliteColumnType.TEXT).ConfigureAwait(false);
                await DB.AddColumnToTable("K", "E", SqliteColumnType.TEXT).ConfigureAwait(false);
                await DB.AddColumnToTable("K", "J", SqliteColumnType.TEXT).ConfigureAwait(false);
                await DB.AddColumnToTable("K", "RELS", SqliteColumnType.TEXT).ConfigureAwait(false);
                await DB.AddColumnToTable("K", "SORTORDER", SqliteColumnType.INTEGER).ConfigureAwait(false);
                await DB.AddColumnToTable("K", "ISHIRA", SqliteColumnType.INTEGER).ConfigureAwait(false);
                await DB.AddColumnToTable("K", "HASDIACRITS", SqliteColumnType.INTEGER).ConfigureAwait(false);
                await DB.AddColumnToTable("K", "HINTID", SqliteColumnType.INTEGER).ConfigureAwait(false);
                await DB.AddColumnToTable("K", "PRONUNGUIDE", SqliteColumnType.TEXT).ConfigureAwait(false);
                await DB.AddColumnToTable("K", "SUBCHARS", SqliteColumnType.TEXT).ConfigureAwait(false);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Adds an id to SETTINGS, rebuilds it through AddAutoIDToTable with the column list below,
        /// and then adds every setting column that is still missing.
        /// </summary>
        private static async Task UnifyTable_Settings()
        {
            try
            {
                await DB.AddColumnToTable("SETTINGS", "id", SqliteColumnType.INTEGER).ConfigureAwait(false);
                // The column definitions passed to AddAutoIDToTable. The calls after it add
                // columns that this list leaves out, such as J6MIGRATIONNUM, LVLDESCSHOWNCOUNT7 to
                // 10 and the QUESTIONFORMAT columns.
                var pks = "\"PK\" INTEGER, \"ENT\" INTEGER, \"OPT\" INTEGER, \"ADMINMODE\" INTEGER, \"AUDIOSPEED\" INTEGER, \"BASICSLOADED\" INTEGER, \"FIRSTLOAD\" INTEGER, \"KJADSHOWN\" INTEGER, \"LVL10LOADED\" INTEGER, \"LVL4LOADED\" INTEGER, \"LVL5LOADED\" INTEGER, \"LVL6LOADED\" INTEGER, \"LVL7LOADED\" INTEGER, \"LVL8LOADED\" INTEGER, \"LVL9LOADED\" INTEGER, \"LVLDESCSHOWNCOUNT1\" INTEGER, \"LVLDESCSHOWNCOUNT2\" INTEGER, \"LVLDESCSHOWNCOUNT3\" INTEGER, \"LVLDESCSHOWNCOUNT4\" INTEGER, \"LVLDESCSHOWNCOUNT5\" INTEGER, \"LVLDESCSHOWNCOUNT6\" INTEGER, \"MAINFONT\" INTEGER, \"MIGRATIONNUM\" INTEGER, \"MYMIGRATIONNUM\" INTEGER, \"PURCH1\" INTEGER, \"PURCH10\" INTEGER, \"PURCH2\" INTEGER, \"PURCH3\" INTEGER, \"PURCH4\" INTEGER, \"PURCH5\" INTEGER, \"PURCH6\" INTEGER, \"PURCH7\" INTEGER, \"PURCH8\" INTEGER, \"PURCH9\" INTEGER, \"RATEMESHOWN\" INTEGER, \"WRITEOPTIONSHOWN\" INTEGER, \"WRITING\" INTEGER, \"LASTSYNC\" TIMESTAMP, \"USERID\" VARCHAR";
                await DB.AddAutoIDToTable("SETTINGS", pks, false).ConfigureAwait(false);
                await DB.AddColumnToTable("SETTINGS", "ADMINMODE", SqliteColumnType.INTEGER).ConfigureAwait(false);
                // The fourth argument is a default value. AUDIOSPEED gets 1, and the columns given
                // "0" further down get 0.
                await DB.AddColumnToTable("SETTINGS", "AUDIOSPEED", SqliteColumnType.INTEGER, "1").ConfigureAwait(false);
                await DB.AddColumnToTable("SETTINGS", "BASICSLOADED", SqliteColumnType.INTEGER).ConfigureAwait(false);
                await DB.AddColumnToTable("SETTINGS", "FIRSTLOAD", SqliteColumnType.INTEGER).ConfigureAwait(false);
                await DB.AddColumnToTable("SETTINGS", "KJADSHOWN", SqliteColumnType.INTEGER).ConfigureAwait(false);
                await DB.AddColumnToTable("SETTINGS", "LVL10LOADED", SqliteColumnType.INTEGER).ConfigureAwait(false);
                await DB.AddColumnToTable("SETTINGS", "LVL4LOADED", SqliteColumnType.INTEGER).ConfigureAwait(false);
                await DB.AddColumnToTable("SETTINGS", "LVL5LOADED", SqliteColumnType.INTEGER).ConfigureAwait(false);
                await DB.AddColumnToTable("SETTINGS", "LVL6LOADED", SqliteColumnType.INTEGER).ConfigureAwait(false);
                await DB.AddColumnToTable("SETTINGS", "LVL7LOADED", SqliteColumnType.INTEGER).ConfigureAwait(false);
                await DB.AddColumnToTable("SETTINGS", "LVL8LOADED", SqliteColumnType.INTEGER).ConfigureAwait(false);
                await DB.AddColumnToTable("SETTINGS", "LVL9LOADED", SqliteColumnType.INTEGER).ConfigureAwait(false);
                await DB.AddColumnToTable("SETTINGS", "LVLDESCSHOWNCOUNT1", SqliteColumnType.INTEGER).ConfigureAwait(false);
                await DB.AddColumnToTable("SETTINGS", "LVLDESCSHOWNCOUNT2", SqliteColumnType.INTEGER).ConfigureAwait(false);
                await DB.AddColumnToTable("SETTINGS", "LVLDESCSHOWNCOUNT3", SqliteColumnType.INTEGER).ConfigureAwait(false);
                await DB.AddColumnToTable("SETTINGS", "LVLDESCSHOWNCOUNT4", SqliteColumnType.INTEGER).ConfigureAwait(false);
                await DB.AddColumnToTable("SETTINGS", "LVLDESCSHOWNCOUNT5", SqliteColumnType.INTEGER).ConfigureAwait(false);
                await DB.AddColumnToTable("SETTINGS", "LVLDESCSHOWNCOUNT6", SqliteColumnType.INTEGER).ConfigureAwait(false);
                await DB.AddColumnToTable("SETTINGS", "LVLDESCSHOWNCOUNT7", SqliteColumnType.INTEGER).ConfigureAwait(false);
                await DB.AddColumnToTable("SETTINGS", "LVLDESCSHOWNCOUNT8", SqliteColumnType.INTEGER).ConfigureAwait(false);
                await DB.AddColumnToTable("SETTINGS", "LVLDESCSHOWNCOUNT9", SqliteColumnType.INTEGER).ConfigureAwait(false);
                await DB.AddColumnToTable("SETTINGS", "LVLDESCSHOWNCOUNT10", SqliteColumnType.INTEGER).ConfigureAwait(false);
                await DB.AddColumnToTable("SETTINGS", "MAINFONT", SqliteColumnType.INTEGER).ConfigureAwait(false);
                await DB.AddColumnToTable("SETTINGS", "MIGRATIONNUM", SqliteColumnType.INTEGER).ConfigureAwait(false);
                await DB.AddColumnToTable("SETTINGS", "MYMIGRATIONNUM", SqliteColumnType.INTEGER).ConfigureAwait(false);
                await DB.AddColumnToTable("SETTINGS", "J6MIGRATIONNUM", SqliteColumnType.INTEGER).ConfigureAwait(false);
                await DB.AddColumnToTable("SETTINGS", "PURCH1", SqliteColumnType.INTEGER).ConfigureAwait(false);
                await DB.AddColumnToTable("SETTINGS", "PURCH10", SqliteColumnType.INTEGER).ConfigureAwait(false);
                await DB.AddColumnToTable("SETTINGS", "PURCH2", SqliteColumnType.INTEGER).ConfigureAwait(false);
                await DB.AddColumnToTable("SETTINGS", "PURCH3", SqliteColumnType.INTEGER).ConfigureAwait(false);
                await DB.AddColumnToTable("SETTINGS", "PURCH4", SqliteColumnType.INTEGER).ConfigureAwait(false);
                await DB.AddColumnToTable("SETTINGS", "PURCH5", SqliteColumnType.INTEGER).ConfigureAwait(false);
                await DB.AddColumnToTable("SETTINGS", "PURCH6", SqliteColumnType.INTEGER).ConfigureAwait(false);
                await DB.AddColumnToTable("SETTINGS", "PURCH7", SqliteColumnType.INTEGER).ConfigureAwait(false);
                await DB.AddColumnToTable("SETTINGS", "PURCH8", SqliteColumnType.INTEGER).ConfigureAwait(false);
                await DB.AddColumnToTable("SETTINGS", "PURCH9", SqliteColumnType.INTEGER).ConfigureAwait(false);
                await DB.AddColumnToTable("SETTINGS", "RATEMESHOWN", SqliteColumnType.INTEGER).ConfigureAwait(false);
                await DB.AddColumnToTable("SETTINGS", "WRITEOPTIONSHOWN", SqliteColumnType.INTEGER).ConfigureAwait(false);
                await DB.AddColumnToTable("SETTINGS", "WRITING", SqliteColumnType.INTEGER).ConfigureAwait(false);
                await DB.AddColumnToTable("SETTINGS", "WRITINGDAKUTEN", SqliteColumnType.INTEGER, "0").ConfigureAwait(false);
                await DB.AddColumnToTable("SETTINGS", "QUESTIONFORMATWORD", SqliteColumnType.INTEGER, "0").ConfigureAwait(false);
                await DB.AddColumnToTable("SETTINGS", "QUESTIONFORMATSENT", SqliteColumnType.INTEGER, "0").ConfigureAwait(false);
                await DB.AddColumnToTable("SETTINGS", "QUESTIONFORMATCONJ", SqliteColumnType.INTEGER, "0").ConfigureAwait(false);
                await DB.AddColumnToTable("SETTINGS", "LASTSYNC", SqliteColumnType.UINT, "0").ConfigureAwait(false);
                await DB.AddColumnToTable("SETTINGS", "USERID", SqliteColumnType.TEXT, "0").ConfigureAwait(false);
                await DB.AddColumnToTable("SETTINGS", "SRSFREQ", SqliteColumnType.FLOAT).ConfigureAwait(false);
                await DB.AddColumnToTable("SETTINGS", "APPLEPENCILMODE", SqliteColumnType.INTEGER).ConfigureAwait(false);
                await DB.AddColumnToTable("SETTINGS", "REVIEWORDERMODE", SqliteColumnType.INTEGER).ConfigureAwait(false);
                await DB.AddColumnToTable("SETTINGS", "LASTDATAUPDATEID", SqliteColumnType.INTEGER).ConfigureAwait(false);
                await DB.AddColumnToTable("SETTINGS", "ServerUserID", SqliteColumnType.INTEGER).ConfigureAwait(false);
                await DB.AddColumnToTable("SETTINGS", "iCloudUnid", SqliteColumnType.TEXT).ConfigureAwait(false);
                await DB.AddColumnToTable("SETTINGS", "ServerSyncVersion", SqliteColumnType.INTEGER).ConfigureAwait(false);
                await DB.AddColumnToTable("SETTINGS", "InstalledVersion", SqliteColumnType.TEXT).ConfigureAwait(false);
                await DB.AddColumnToTable("SETTINGS", "KJDBVERSION", SqliteColumnType.INTEGER).ConfigureAwait(false);
                await DB.AddColumnToTable("SETTINGS", "DBVERSION", SqliteColumnType.INTEGER).ConfigureAwait(false);
                await DB.AddColumnToTable("SETTINGS", "VOICEGENDER", SqliteColumnType.INTEGER).ConfigureAwait(false);
                await DB.AddColumnToTable("SETTINGS", "ANDROIDACCNTASKED", SqliteColumnType.INTEGER).ConfigureAwait(false);
                await DB.AddColumnToTable("SETTINGS", "VIBRATEONWRONG", SqliteColumnType.INTEGER).ConfigureAwait(false);
                await DB.AddColumnToTable("SETTINGS", "HANGULKTOEANSWERFORMAT", SqliteColumnType.INTEGER).ConfigureAwait(false);
                await DB.AddColumnToTable("SETTINGS", "HANGULETOKANSWERFORMAT", SqliteColumnType.INTEGER).ConfigureAwait(false);
                await DB.AddColumnToTable("SETTINGS", "KANAQUESTIONCOUNT", SqliteColumnType.INTEGER).ConfigureAwait(false);
                await DB.AddColumnToTable("SETTINGS", "WORDQUESTIONCOUNT", SqliteColumnType.INTEGER).ConfigureAwait(false);
                await DB.AddColumnToTable("SETTINGS", "SERVERUNIQUEID", SqliteColumnType.TEXT).ConfigureAwait(false);
                await DB.AddColumnToTable("SETTINGS", "COLORSCHEME", SqliteColumnType.INTEGER).ConfigureAwait(false);
                await DB.AddColumnToTable("SETTINGS", "MONETIZATIONTYPEINDEX", SqliteColumnType.INTEGER).ConfigureAwait(false);
                await DB.AddColumnToTable("SETTINGS", "FIRSTLESSONCOMPLETED", SqliteColumnType.INTEGER).ConfigureAwait(false);
                await DB.AddColumnToTable("SETTINGS", "ADSPURCHASESCREENSHOWN", SqliteColumnType.INTEGER).ConfigureAwait(false);
                await DB.AddColumnToTable("SETTINGS", "GOALSDATA", SqliteColumnType.TEXT).ConfigureAwait(false);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Lists all tables, leaves out any name containing an underscore, and calls
        /// DB.RemoveZsFromTable on each one left.
        /// </summary>
        private static async Task RemoveZsFromTables()
        {
            var tables = (await DB.GetTableListAsync().ConfigureAwait(false)).Where(o => !o.Name.Contains("_")).ToList();
            await tables.ForEachAsync(async o =>
            {
                 await DB.RemoveZsFromTable(o.Name).ConfigureAwait(false);
            }).ConfigureAwait(false);
        }
        /// <summary>
        /// Takes the first level whose title matches exactly, sets its sortOrder, and saves it,
        /// even when the value was already correct. With duplicate titles only the first is
        /// changed. If nothing matches, the method does nothing.
        /// </summary>
        private static async Task VerifyLevelHasSortOrder(List<L> levels, string title, int order)
        {
            var l = levels.Where(o => o.title == title).FirstOrDefault();
            if (l != null)
            {
                l.sortOrder = order;
                await DB.UpdateAsync(l);
            }
        }
        /// <summary>
        /// Works like VerifyLevelHasSortOrder but writes lvlDetailTitle instead. Any existing text
        /// is replaced, and a title that is not found is ignored.
        /// </summary>
        private static async Task VerifyLevelHasDescription(List<L> levels, string title, string description)
        {
            var l = levels.Where(o => o.title == title).FirstOrDefault();
            if (l != null)
            {
                l.lvlDetailTitle = description;
                await DB.UpdateAsync(l);
            }
        }

        /// <summary>
        /// Finds the K row whose text is kana and sets its HINTID by PK. hintId is an int, so
        /// interpolating it into the SQL gives a plain number.
        /// </summary>
        private static async Task AddHintToKana(string kana, int hintId)
        {
            var k = await DB.GetKana(kana).ConfigureAwait(false);
            await DB.ExecuteAsync($"UPDATE K SET HINTID = {hintId} WHERE PK = {k.PK}").ConfigureAwait(false);
        }
        /// <summary>
        /// Overwrites ID with PK on every row of the named table. The name is put into the SQL as
        /// an identifier, and the only caller passes "G".
        /// </summary>
        private static async Task SetIdFromPK(string tableName)
        {
            await DB.ExecuteAsync($"UPDATE {tableName} SET ID = PK").ConfigureAwait(false);
        }      
    }
}
