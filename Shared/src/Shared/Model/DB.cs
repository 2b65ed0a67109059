/*
 * Wraps one SQLite connection in static helpers that start up the database and then read and write
 * levels, groups, kana, words, hints, progress rows and the single-row settings table. Initialize
 * or InitializeWithoutAppLoad must run first, because every other member uses the static
 * connection and is unusable until one of them sets it. Initialize runs unification, the language
 * migration and the kana/word-to-progress linking in that order, then sets loaded, which
 * WaitTillLoadedAsync polls. Background startup work then fetches the server user, restores
 * purchases and logs the first load. The schema helpers at the end change a table by renaming it,
 * creating a new one, copying rows across and dropping the old copy.
 */
using Microsoft.Maui.Graphics;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using System;
using SQLite;
using Shared.Model.SqlEntities;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using Shared.Model.DB_Unifier;
using Shared.Extensions;
using Shared.Model.Migrate;
using Shared.Helpers;
using Shared.Server;

namespace Shared.Model {
    public static class DB {
        /// <summary>
        /// Becomes true only after an initializer finishes without throwing. If Initialize fails,
        /// it stays false and WaitTillLoadedAsync never returns.
        /// </summary>
        public static bool loaded = false;

        /// <summary>
        /// Null until an initializer runs. Each query method dereferences it directly, so a call
        /// made earlier throws NullReferenceException instead of waiting.
        /// </summary>
        private static SQLiteAsyncConnection db;
        /// <summary>
        /// Cached copy of the first SETTINGS row. GetSettings, FetchSettings and each setting
        /// update below overwrite it after their write, so it mirrors the last read, not live data.
        /// </summary>
        private static SETTINGS settings;
        /// <summary>
        /// Assigned inside a background task started by Initialize, so it can still be null for a
        /// while after Initialize returns.
        /// </summary>
        private static ServerUserHelper serverUserHelper;

        /// <summary>
        /// Opens the connection and marks the database loaded, with no unification, migration,
        /// progress linking or background startup work. Any exception is swallowed, which leaves
        /// loaded false.
        /// </summary>
        public static void InitializeWithoutAppLoad(string dbPath)
        {
            try
            {
                  // storeDateTimeAsTicks makes DateTime columns hold tick counts.
                  // ConvertEpochDatesToTicks produces values in this same format.
                  db = new SQLiteAsyncConnection(dbPath, storeDateTimeAsTicks: true);
                  loaded = true;
            }
            catch (Exception ex)
            {}
        }
        

        /// <summary>
        /// Runs startup synchronously by blocking on each async step, because the migrations must
        /// finish before VerifyProgsLinked reads the rows they may have changed.
        /// </summary>
        public static void Initialize(string dbPath)
        {
            try
            {
                db = new SQLiteAsyncConnection(dbPath, storeDateTimeAsTicks: true);
                
                // Unification runs before the language-specific migrations, so they see the
                // unified schema.
                DBUnifier.Unify().GetAwaiter().GetResult();

                // At most one migration runs. Korean takes priority if both flags are set, and
                // neither runs when both are false.
                if(Global.IsKorean)
                {
                    KoreanMigration.Migrate().GetAwaiter().GetResult();
                }
                else if(Global.IsKanji)
                {
                    KanjiMigration.Migrate().GetAwaiter().GetResult();
                }

                // Linking comes after the migrations so newly added kana and word rows also get
                // progress rows.
                VerifyProgsLinked();

                loaded = true;
            }
            catch (Exception ex)
            {
                // On failure the error is reported and loaded stays false, but the background
                // tasks below are still started against whatever connection exists.
                ServerHelper.SendCommentFireAndForget($"load error 1", ex.ToString());
            }
            
            // The server user lookup runs off the calling thread, so GetServerUser does nothing
            // until this assignment has happened.
            Task.Run(() => 
            {
                serverUserHelper = new ServerUserHelper(GetSettings(), db);
                serverUserHelper.GetServerUser();
            });

            AutoRestorePurchasesIfNeededAndWhenDBReadyFireAndForget();

            Task.Run(async () => {
                // The 3000 ms delay lets startup settle before settings are read for first-load
                // logging.
                await Task.Delay(3000);
                
                settings = GetSettings();
                // FIRSTLOAD is reset to 0 right after the log is sent, so the first-load comment
                // goes out only once per install.
                if(Global.LogFirstLoadToPurchPath && settings.FIRSTLOAD == 1)
                {
                    ServerHelper.SendCommentFireAndForget("LogFirstLoadToPurchPath", "First Load (monetize: " + EnumHelper.MonetizationStratStringFromInt(settings.MONETIZATIONTYPEINDEX) + ")");
                    UpdateSettingToNumericValue("FIRSTLOAD", "0").GetAwaiter().GetResult();
                }
            });
        }

        /// <summary>
        /// Gives every kana and word whose PROG is 0 a progress row. Kana are only linked to an
        /// existing row with CLOUDUNID "k" plus J. Words get a new row with CLOUDUNID "w" plus J
        /// when none exists.
        /// </summary>
        private static void VerifyProgsLinked()
        {
            var allProgs = GetProgs().GetAwaiter().GetResult();

            // Sorting by id descending puts the largest id first, so new rows can be numbered past
            // it. With ids 1 to 40, the first new word row gets 41.
            allProgs = allProgs.OrderByDescending(o => o.id).ToList();
            // An empty table gives -1, so the first inserted row gets id 0 after the increment.
            var highestId = allProgs.Any() ? allProgs[0].id : -1;
            

            GetKanas().GetAwaiter().GetResult().Where(o => o.PROG == 0).ToList().ForEach(o => {
                // Kana without a matching progress row are left with PROG 0. No row is created for
                // them here.
                var myProg = allProgs.Where(p => p.CLOUDUNID == "k" + o.J).FirstOrDefault();
                if (myProg != null)
                {
                    ExecuteAsync($"UPDATE K SET Prog = {myProg.id} WHERE J = ?", o.J).GetAwaiter().GetResult();
                }
            });

            GetWords().GetAwaiter().GetResult().Where(o => o.PROG == 0).ToList().ForEach(o => {
                string unid = "w" + o.J;
                var myProg = allProgs.Where(p => p.CLOUDUNID == unid).FirstOrDefault();
                if (myProg == null)
                {
                    // The counter is kept by hand and advanced once per insert, so each new row
                    // gets the next free id above the starting maximum.
                    highestId++;
                    ExecuteAsync($"INSERT INTO PROG(id, CLOUDUNID) VALUES({highestId}, ?)", unid).GetAwaiter().GetResult();
                    // The new row is read back by its unid to get a Prog object whose id is then
                    // written into W.
                    myProg = GetProg(unid).GetAwaiter().GetResult();
                }

                if (myProg != null)
                {
                    ExecuteAsync($"UPDATE W SET Prog = {myProg.id} WHERE J = ?", o.J).GetAwaiter().GetResult();
                }
            });
        }

        /// <summary>
        /// Does nothing unless purchase auto-restore is enabled. Otherwise it waits in the
        /// background for settings to hold a cloud identifier before restoring purchases and
        /// syncing progress.
        /// </summary>
        public static void AutoRestorePurchasesIfNeededAndWhenDBReadyFireAndForget()
        {
            if(!Global.AutoRestorePurchases)
            {
                return;
            }

            Task.Run(async () => {
                var quitCount = 0;
                // Polls every 100 ms for up to 100 tries, so it waits about 10 seconds before
                // giving up without restoring.
                while((GetSettings() == null || GetSettings().iCloudUnid == null) && quitCount < 100)
                {
                    await Task.Delay(100).ConfigureAwait(false);
                    quitCount++;
                }

                // quitCount reaches 100 only when the wait timed out, so restore runs only if the
                // identifier appeared in time.
                if(quitCount < 100)
                {
                    try
                    {
                        await InAppPurchaseHelper.RestorePurchases().ConfigureAwait(false);

                        // sync progress too
                        ServerProgressHelper.SyncFireAndForget();
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex);
                        // The rethrown exception ends the background task. No caller awaits that
                        // task.
                        throw;
                    }
                }
            });
        }

        /// <summary>
        /// Returns a value from 0 to maxInt inclusive, because Next excludes its upper bound. For
        /// maxInt 3 that is 0, 1, 2 or 3.
        /// </summary>
        private static int GetRandInt(int maxInt)
        {
            var rand = new Random();
            return rand.Next(maxInt + 1);
        }

        /// <summary>
        /// Polls the loaded flag every 10 ms. Callers wait for as long as startup has not
        /// succeeded.
        /// </summary>
        public static async Task WaitTillLoadedAsync()
        {
            while(!loaded)
            {
                await Task.Delay(10).ConfigureAwait(false);
            }
        }

        public static void GetServerUser()
        {
            // Null-conditional because the helper is created asynchronously by Initialize. Before
            // that, this call is a no-op.
            serverUserHelper?.GetServerUser();
        }

        #region L

        public static Task<List<L>> GetLevels()
        {
            return db.Table<L>().ToListAsync();
        }

        public static Task<L> GetLevelWithId(int id)
        {
            return db.Table<L>().Where(o => o.id == id).FirstOrDefaultAsync();
        }

        public static Task<L> GetLevelWithPk(int pk)
        {
            return db.Table<L>().Where(o => o.pk == pk).FirstOrDefaultAsync();
        }

        /**
         * Get the first level in the given tier, based on sortOrder
         * */
        public static Task<L> GetLevelWithTierAndOrder(int tier, int order)
        {
            // FirstOrDefault picks one row when several share tier and sortOrder. It returns null
            // when none match.
            return db.Table<L>().Where(o => o.tier == tier && o.sortOrder == order).FirstOrDefaultAsync();
        }

        public static Task<List<L>> GetLevelsForTier(int tier)
        {
            // Returns the tier's levels ascending by sortOrder. GetAllWordsForJLPTLevel relies on
            // this order for its word order.
            return db.Table<L>().Where(o => o.tier == tier).OrderBy(o => o.sortOrder).ToListAsync();
        }

        #endregion

        #region Settings

        /// <summary>
        /// Blocks on the query, updates the cached field and returns the row, or null when SETTINGS
        /// is empty.
        /// </summary>
        public static SETTINGS GetSettings()
        {
            settings = db.Table<SETTINGS>().FirstOrDefaultAsync().GetAwaiter().GetResult();
            return settings;
        }

        public static void FetchSettings()
        {
            settings = db.Table<SETTINGS>().FirstOrDefaultAsync().GetAwaiter().GetResult();
        }

        public static async Task SetMigrationNum(int newNum)
        {
            // No WHERE clause, so every SETTINGS row is updated. FetchSettings then refreshes the
            // cached copy.
            await ExecuteAsync($"UPDATE SETTINGS SET MIGRATIONNUM = {newNum}").ConfigureAwait(false);
            FetchSettings();
        }

        // 11/16/22 I hate that I made this more complicated, but couldn't find single param approach that didn't get messed up with string concatenation
        //      and didn't have switch statements everywhere.
        public static async Task UpdateSettingToStringValue(string column, string stringValue)
        {
            // The column name is pasted into the SQL while the value is bound as a parameter.
            // Callers therefore pass a real column name and any string value.
            await ExecuteAsync($"UPDATE SETTINGS SET {column} = ?", stringValue).ConfigureAwait(false);
            FetchSettings();
        }

        public static async Task UpdateSettingToNumericValue(string column, string numericValue)
        {
            // Here the value is pasted into the SQL text as it is, so it must already be a numeric
            // literal such as "0" or "1".
            await ExecuteAsync($"UPDATE SETTINGS SET {column} = {numericValue}").ConfigureAwait(false);
            FetchSettings();
        }

        public static async Task SetRateMeShown()
        {
            await ExecuteAsync($"UPDATE SETTINGS SET RATEMESHOWN = 1").ConfigureAwait(false);
            FetchSettings();
        }

        public static async Task SetFIRSTLESSONCOMPLETED()
        {
            await ExecuteAsync($"UPDATE SETTINGS SET FIRSTLESSONCOMPLETED = 1").ConfigureAwait(false);
            FetchSettings();
        }

        public static async Task SetADSPURCHASESCREENSHOWN()
        {
            await ExecuteAsync($"UPDATE SETTINGS SET ADSPURCHASESCREENSHOWN = 1").ConfigureAwait(false);
            FetchSettings();
        }

        public static async Task SetJ6MigrationNum(int migrationNum)
        {
            await ExecuteAsync($"UPDATE SETTINGS SET J6MIGRATIONNUM = {migrationNum}").ConfigureAwait(false);
            FetchSettings();
        }

        #endregion

        #region G

        /**
         * Get list of groups for level Num
         * */
        public static Task<List<G>> GetGroupsForLevelNum(int levelNum)
        {
            // Filters on the same column l as GetGroupsForLevelPk, ordered by sortOrder.
            return db.Table<G>().Where(o => o.l == levelNum).OrderBy(o => o.sortOrder).ToListAsync();
        }

        /**
         * Get list of groups for level Pk
         * */
        public static Task<List<G>> GetGroupsForLevelPk(int levelPk)
        {
            return db.Table<G>().Where(o => o.l == levelPk).OrderBy(o => o.sortOrder).ToListAsync();
        }

        public static Task<List<G>> GetAllGroups()
        {
            return db.Table<G>().ToListAsync();
        }

        public static Task<G> GetGroupWithId(int id)
        {
            return db.Table<G>().Where(o => o.id == id).FirstOrDefaultAsync();
        }

        public static Task<G> GetGroupWithPk(int pk)
        {
            return db.Table<G>().Where(o => o.pk == pk).FirstOrDefaultAsync();
        }

        public static async Task SetDetailTitleForG(int gPk, string detailTitle)
        {
            // The title is bound as a parameter and the pk is interpolated. A pk with no match
            // updates nothing.
            await ExecuteAsync($"UPDATE G Set detailTitle = ? WHERE PK = {gPk}", detailTitle).ConfigureAwait(false);
            
        }

        public static async Task UpdateGramProgUnid(Prog prog, string unid)
        {
            // Rewrites the CLOUDUNID of the row whose id matches prog.id, which GetProg(string)
            // and GetWord(Prog, ...) use to find it.
            await ExecuteAsync($"UPDATE Prog Set CLOUDUNID = ? WHERE id = {prog.id}", unid).ConfigureAwait(false);
        }

        #endregion

        #region K

        public static Task<K> GetKana(string jChar)
        {
            return db.Table<K>().Where(o => o.J == jChar).FirstOrDefaultAsync();
        }

        public static Task<K> GetKana(int progId)
        {
            // Finds the kana whose PROG column points at the given progress id. This is how
            // progress rows are mapped back to kana.
            return db.Table<K>().Where(o => o.PROG == progId).FirstOrDefaultAsync();
        }

        public static Task<K> GetKanaBySubChars(string subChars)
        {
            return db.Table<K>().Where(o => o.SUBCHARS == subChars).FirstOrDefaultAsync();
        }

        public static Task<List<K>> GetKanas()
        {
            return db.Table<K>().ToListAsync();
        }

        public static Task<List<K>> GetKanas(int groupId)
        {
            return db.Table<K>().Where(o => o.G == groupId).ToListAsync();

        }

        /// <summary>
        /// Starts one GetProg query per kana, then awaits them all. The results keep the kana
        /// order, and a slot is null when no row has that id.
        /// </summary>
        public static async Task<List<Prog>> GetKanaProgs()
        {
            var allKanas = await GetKanas().ConfigureAwait(false);

            var tasks = new List<Task<Prog>>();

            allKanas.ForEach(o => {
                tasks.Add(GetProg(o.PROG));
            });

            return (await Task.WhenAll(tasks)).ToList();
        }

        /// <summary>
        /// A positive max takes the row-limited variant, and any other value fetches all learned
        /// rows. Each progress id is then mapped to a kana, and ids with no kana are skipped, so
        /// the list can be shorter than max.
        /// </summary>
        public static async Task<List<K>> GetLearnedKanas(int max = -1)
        {
            List<K> returnList = new List<K>();

            var learnedProgs = max > 0 ? await GetLearnedProgs(max).ConfigureAwait(false) : await GetLearnedProgs().ConfigureAwait(false);
            for (int i = 0; i < learnedProgs.Count; i++)
            {
                // Progress ids that belong to words instead of kana return null here and are
                // dropped.
                K kana = await GetKana(learnedProgs[i].id).ConfigureAwait(false);
                if (kana != null)
                {
                    returnList.Add(kana);
                }
            }

            return returnList;
        }

        #endregion
        
        #region Hint

        public static async Task AddHint(int id, string audioFile, int sortOrder, int level, int lesson, string title, string data)
        {
            // A second call with an existing id is ignored, so reseeding hints does not create
            // duplicates or overwrite the stored hint.
            if (await GetHint(id).ConfigureAwait(false) == null)
            {
                // The numeric fields are interpolated and the three text fields are bound in the
                // order title, data, audioFile, matching the column list.
                await ExecuteAsync($"INSERT INTO Hint(id, SortOrder, Level, Lesson, Title, Data, AudioFile) VALUES({id}, {sortOrder}, {level}, {lesson}, ?, ?, ?);", title, data, audioFile).ConfigureAwait(false);
            }
        }

        public static Task<Hint> GetHint(int hintId)
        {
            return db.Table<Hint>().Where(o => o.id == hintId).FirstOrDefaultAsync();
        }
        
        public static Task<List<Hint>> GetAllHints()
        {
            return db.Table<Hint>().OrderBy(o => o.SortOrder).ToListAsync();
        }

        /**
         * If string to escape have a single quote in it, it messes up the queries, so
         * the single quote has to be escaped
         * */
        public static string EscapeSpecialCharsForSql(string inString)
        {
            // Doubles each single quote, so "it's" becomes "it''s". A null input throws
            // NullReferenceException.
            return inString.Replace("'", "''");
        }
        #endregion
        
        #region W

        public static Task<List<W>> GetWords()
        {
            return db.Table<W>().ToListAsync();
        }

        public static Task<List<W>> GetWordsWithKj(string kj)
        {
            // Substring match, so a kj of one character returns every word whose KJ contains it
            // anywhere.
            return db.Table<W>().Where(o => o.KJ.Contains(kj)).ToListAsync();
        }

        /**
         * Get list of words for groupPk
         * */
        public static Task<List<W>> GetWords(int groupPk)
        {
            // Ordering by id gives a stable word order within a group, which GetAllWords and
            // GetAllWordsForJLPTLevel inherit.
            return db.Table<W>().Where(o => o.G == groupPk).OrderBy(o => o.id).ToListAsync();
        }

        public static Task<W> GetWord(string kj, string k)
        {
            return db.Table<W>().Where(o => o.KJ == kj && o.K == k).FirstOrDefaultAsync();
        }

        public static Task<W> GetWord(string j)
        {
            return db.Table<W>().Where(o => o.J == j).FirstOrDefaultAsync();
        }

        public static Task<W> GetFirstSingleKjWithKj(string kjChar)
        {
            // FIRSTSINGLEKJ == 1 limits the match to flagged words, and FirstOrDefault returns one
            // of them or null.
            return db.Table<W>().Where(o => o.FIRSTSINGLEKJ == 1 && o.KJ.Contains(kjChar)).FirstOrDefaultAsync();
        }

        public static Task<W> GetWordWithKjData(string kjChar)
        {
            // Like GetFirstSingleKjWithKj, but it also needs a non-empty CORDS value.
            return db.Table<W>().Where(o => o.FIRSTSINGLEKJ == 1 && o.KJ.Contains(kjChar) && !string.IsNullOrEmpty(o.CORDS)).FirstOrDefaultAsync();
        }

        public static Task<W> GetWord(int progId)
        {
            return db.Table<W>().Where(o => o.PROG == progId).FirstOrDefaultAsync();
        }

        /// <summary>
        /// Mirrors GetLearnedKanas. Learned progress ids are mapped to words, and ids belonging to
        /// kana are skipped.
        /// </summary>
        public static async Task<List<W>> GetLearnedWords(int max = -1)
        {
            List<W> returnList = new List<W>();

            var learnedProgs = max > 0 ? await GetLearnedProgs(max).ConfigureAwait(false) : await GetLearnedProgs().ConfigureAwait(false);
            for(int i = 0; i < learnedProgs.Count; i++)
            {
                W word = await GetWord(learnedProgs[i].id).ConfigureAwait(false);
                if (word != null)
                {
                    returnList.Add(word);
                }
            }

            return returnList;
        }

        /**
         * Gets all the words in the database (could be 5,000)
         * */
        public static async Task<List<W>> GetAllWords()
        {
            List<W> returnList = new List<W>();
            var allGroups = await GetAllGroups();
            allGroups.ForEach(o =>
            {
                var words = GetWords(o.pk).GetAwaiter().GetResult();
                returnList.AddRange(words);
            });

            return returnList;
        }

        /**
         * Gets all the words in the database, but returns the
         * global version of the words if it already exists (runs GetWords() if not)
         * */
        public async static Task<List<W>> GetAllWordsOnce()
        {
            // Only the first call queries. Later calls return the same list, so changes made to W
            // afterwards are not seen until Global.AllWords is cleared.
            if (Global.AllWords == null)
            {
                Global.AllWords = await GetWords().ConfigureAwait(false);
            }

            return Global.AllWords;
        }

        /**
         * For the given JLPT level, get all words
         * */
        public static async Task<List<W>> GetAllWordsForJLPTLevel(int jlptLevel)
        {
            List<W> returnList = new List<W>();

            // This is the tier number that corresponds to the JLPT level
            int tier = jlptLevel == 5 ? 1 : jlptLevel == 4 ? 2 : jlptLevel == 3 ? 3: jlptLevel == 2 ? 4 : jlptLevel == 1 ? 5 : 0;

            List<L> levels = new List<L>();

            // JLPT 5 uses only the level with id 1 instead of all of tier 1. If that level is
            // missing, the null entry throws at levels[i].pk below.
            if (jlptLevel == 5)
            {
                levels.Add(await GetLevelWithId(1).ConfigureAwait(false));
            }
            else
            {
                levels.AddRange(await GetLevelsForTier(tier).ConfigureAwait(false));
            }
            

            // For JLPT 3: the tier 3 levels in sortOrder, each level's groups by that level's pk,
            // then each group's words by id, all concatenated.
            for(int i = 0; i < levels.Count; i++)
            {
                var groups = await GetGroupsForLevelPk(levels[i].pk).ConfigureAwait(false);
                for(int j = 0; j < groups.Count; j++)
                {
                    var words = await GetWords(groups[j].pk).ConfigureAwait(false);
                    returnList.AddRange(words);
                }
            }

            return returnList;
        }
        
        public static async Task UpdateWordJAndK(string oldJ, string newJ, string newK)
        {
            // The word is found by its old J and then updated by PK, so its row identity stays the
            // same. A missing word makes this a no-op.
            W oldWord = await GetWord(oldJ);
            if (oldWord != null)
            {
                await ExecuteAsync($"UPDATE W SET J = ?, K = ? WHERE PK = {oldWord.PK};", newJ, newK).ConfigureAwait(false);
            }
        }

        public static async Task<W> GetWord(Prog prog, List<Prog> allProgs, List<W> allWords)
        {
            // Settings are re-read on every call. Only installed version "j3" matches in memory
            // against allWords, and every other value queries by progress id.
            if (GetSettings().InstalledVersion == "j3")
            {
                try
                {
                    // "NA" means the word is matched by progress id. Otherwise the unid must equal
                    // KJ+K or KJ+"|"+K, so KJ "一" and K "いち" match either "一いち" or "一|いち".
                    var match = prog.CLOUDUNID == "NA" ? 
                        allWords.Where(w => prog.id == w.PROG).FirstOrDefault() :
                        allWords.Where(w => prog.CLOUDUNID == w.KJ + w.K || prog.CLOUDUNID == w.KJ + "|" + w.K).FirstOrDefault();
                    if (match != null)
                    {
                        return match;
                    }
                    else
                    {
                        ServerHelper.SendCommentFireAndForget("----2 1.4.25", $"words returned as null   prog.id: {prog.id} prog.Unid: {prog.CLOUDUNID} wordsCount: {allWords.Count}");
                    }
                }
                catch (Exception ex)
                {
                    // A failure is reported and the method falls through to return null.
                    ServerHelper.SendCommentFireAndForget("----1 1.4.25", $"error in Check Review Status: {ex.InnerException}");
                }
                
            }
            else // KOREAN
            {
                var word = GetWord(prog.id).GetAwaiter().GetResult();
                if (word != null)
                {
                    return word;
                }
            }

            return null;
        }

        #endregion

        #region Prog

        public static Task<Prog> GetProg(int id)
        {
            return db.Table<Prog>().Where(o => o.id == id).FirstOrDefaultAsync();
        }

        public static Task<Prog> GetProg(string unid)
        {
            return db.Table<Prog>().Where(o => o.CLOUDUNID == unid).FirstOrDefaultAsync();
        }

        public static async Task DeleteProg(int id) 
        {
            // The row is loaded first because DeleteAsync needs the object. A missing id makes
            // this a no-op.
            Prog test = await db.Table<Prog>().Where(o => o.id == id).FirstOrDefaultAsync().ConfigureAwait(false);
            if (test != null)
            {
                await db.DeleteAsync(test).ConfigureAwait(false);
            }
            
        }

        public static async Task AddMissingProgs()
        {
            var allKanas = await GetKanas().ConfigureAwait(false);

            // Kana are processed one at a time, each awaited before the next starts.
            foreach (var o in allKanas)
            {
                await ProgressModel.GetOrAddProgForK(o).ConfigureAwait(false);
            }
        }

        public static Task<List<Prog>> GetProgs()
        {
            return db.Table<Prog>().ToListAsync();
        }

        public static Task<Prog> GetProgWithoutBarInUnid(string unid)
        {
            // The stored unid is compared with its bars removed, so a stored "一|いち" matches the
            // argument "一いち".
            return db.Table<Prog>().Where(o => o.CLOUDUNID.Replace("|","") == unid).FirstOrDefaultAsync();
        }

        public static Task<List<Prog>> GetProgsWithUnid(string unid)
        {
            return db.Table<Prog>().Where(o => o.CLOUDUNID == unid).ToListAsync();
        }

        public static Task<List<Prog>> GetDirtyProgs()
        {
            // A row is dirty when either direction's flag is 1.
            return db.Table<Prog>().Where(o => o.ETOK_DIRTY == 1 || o.KTOE_DIRTY == 1).ToListAsync();
        }

        public static Task<List<Prog>> GetLearnedProgs()
        {
            // Rows with a null ETOK_LEVEL are excluded along with level 0, and the result is
            // ordered by id.
            return db.Table<Prog>().Where(o => o.ETOK_LEVEL != null && o.ETOK_LEVEL > 0).OrderBy(o => o.id).ToListAsync();
        }

        /**
         * Used for Kana to images lookup, so it's faster
         * */
        public static Task<List<Prog>> GetLearnedProgs(int max)
        {
            // There is no ordering here, so with a max below the number of learned rows, the rows
            // returned depend on database order.
            return db.Table<Prog>().Where(o => o.ETOK_LEVEL > 0).Take(max).ToListAsync();
        }

        public static Task<List<Prog>> GetProgsInLevel(int level)
        {
            return db.Table<Prog>().Where(o => o.LEVEL_NUM == level).OrderBy(o => o.id).ToListAsync();
        }

        public static Task<List<Prog>> GetLearnedProgsInLevel(int levelPk)
        {
            return db.Table<Prog>().Where(o => o.LEVEL_NUM == levelPk && o.ETOK_LEVEL != null && o.ETOK_LEVEL > 0).OrderBy(o => o.id).ToListAsync();
        }

        /*
         * Return a list of progs that are either ETOK or KTOE and are past the review 
         * time, but less than 24 hours past the time
         * */
        public static Task<List<Prog>> GetPastDueProgs(DateTime nowTime, DateTime minTime)
        {
            // && binds tighter than ||, so a row qualifies when either direction's next review
            // lies strictly between minTime and nowTime. With now 12:00 and min 11:00, an
            // ETOK_NEXTR of 11:30 qualifies.
            return db.Table<Prog>().Where(o => o.ETOK_NEXTR < nowTime && o.ETOK_NEXTR > minTime || o.KTOE_NEXTR < nowTime && o.KTOE_NEXTR > minTime).ToListAsync();
        }

        /**
         * Returns one record if a word has been learned, otherwise null
         * */
        public async static Task<Prog> HaveAnyWordsBeenLearned()
        {
            // Take(1) keeps the query to one row. The result is null when no row has ETOK_LEVEL
            // above 0.
            return await db.Table<Prog>().Where(o => o.ETOK_LEVEL > 0).Take(1).FirstOrDefaultAsync();
        }

        /**
         * Pass prog and db one of its G's pk
         * */
        public static async Task SetProgressLevel(Prog prog, int gPk)
        {
            // The group is found by pk. A missing group leaves prog unchanged and unsaved.
            var g = await GetGroupWithPk(gPk);
            if (g != null)
            {
                prog.LEVEL_NUM = g.l;
                await UpdateAsync(prog).ConfigureAwait(false);
            }
        }

        public static async Task SetProgressLevel(Prog prog, G g)
        {
            // Same as the pk overload, but it takes the group directly and skips the lookup, so g
            // must not be null.
            prog.LEVEL_NUM = g.l;
            await UpdateAsync(prog).ConfigureAwait(false);
        }

        /**
         * Pass prog and it will fetch from storage the G corresponding to prog's unid 
         * and will call SetProgLevel with prog and g
         * 
         * NOTE: this only works on kana, not words (no l1001|iu type words)
         * */
        public static async Task SetProgressLevel(Prog prog)
        {
            // Only unids beginning with "k" are handled. For "kあ", the kana with J "あ" is loaded
            // and its G is used as the group pk.
            if (prog.CLOUDUNID.StartsWith("k"))
            {
                var k = await GetKana(prog.CLOUDUNID.Substring(1));
                if (k != null)
                {
                    await SetProgressLevel(prog, k.G);
                }
            }
        }

        public static async Task ResetAllLocalProgress()
        {
            // Only rows whose ETOK_CRAM is not null are reset. The dirty and sync flags go to 0
            // and the remaining progress columns go to NULL.
            await ExecuteAsync("UPDATE PROG SET " +
                "ETOK_CRAM = NULL, " +
                "ETOK_LEVEL = NULL, " +
                "ETOK_NEXTR = NULL, " +
                "ETOK_PASS = NULL, " +
                "ETOK_DIRTY = 0, " +
                "KTOE_CRAM = NULL, " +
                "KTOE_LEVEL = NULL, " + 
                "KTOE_NEXTR = NULL, " +
                "KTOE_PASS = NULL, " +
                "KTOE_DIRTY = 0, " + 
                "GRAM_CRAM = NULL, " + 
                "GRAM_LEVEL = NULL, " + 
                "GRAM_NEXTR = NULL, " + 
                "GRAM_PASS = NULL, " + 
                "KJTOKE_CRAM = NULL, " + 
                "KJTOKE_LEVEL = NULL, " + 
                "KJTOKE_NEXTR = NULL, " + 
                "KJTOKE_PASS = NULL, " + 
                "LEARNED = NULL, " + 
                "NEEDSR = NULL, " + 
                "SYNCEDWITHCLOUD = 0, " + 
                "WRITINGAVAILABLE = 0, " + 
                "LASTMODIFIED = NULL, " +
                "TEMPR = NULL, " +
                "PN = NULL " +
                "WHERE ETOK_CRAM IS NOT NULL;").ConfigureAwait(false);
        }

        /**
         * Set some progress for the word '一いち' for debugging purposes
         * */
        public static async Task SetFakeProgress()
        {
            // Throws NullReferenceException if no progress row has this unid.
            var word = await GetProg("一いち").ConfigureAwait(false);

            // A pass 6 minutes ago with the next review 1 minute ago makes the row due at once in
            // both directions, at level 1.
            word.ETOK_PASS = DateTime.Now.AddMinutes(-6);
            word.ETOK_NEXTR = DateTime.Now.AddMinutes(-1);
            word.ETOK_LEVEL = 1;
            word.KTOE_PASS = DateTime.Now.AddMinutes(-6);
            word.KTOE_NEXTR = DateTime.Now.AddMinutes(-1);
            word.KTOE_LEVEL = 1;

            await UpdateAsync(word).ConfigureAwait(false);
        }

        public static async Task PrintProgress()
        {
            var allProg = await GetProgs().ConfigureAwait(false);

            allProg.ForEach(o => {
                if (o.ETOK_LEVEL > 0 || o.KTOE_LEVEL > 0)
                {
                    // Negative values mean the review is overdue. The int cast truncates toward
                    // zero, so -1.7 minutes prints as -1.
                    var minutesUntilETokReview = (int)(o.ETOK_NEXTR - DateTime.Now).TotalMinutes;
                    var minutesUntilKtoEReview = (int)(o.KTOE_NEXTR - DateTime.Now).TotalMinutes;
                    Console.WriteLine($"{o.CLOUDUNID} - EToK: {o.ETOK_LEVEL} ({minutesUntilETokReview} mins) [pass: {o.ETOK_PASS} next: {o.ETOK_NEXTR}] - KToE: {o.KTOE_LEVEL} ({minutesUntilKtoEReview} mins) [pass: {o.KTOE_PASS} next: {o.KTOE_NEXTR}]");
                }
            });
        }
        
        #endregion

        #region API

        /**
         * Takes a SQliteEntity (L, G, or K) and either inserts or updaets it
         * NOTE:  - this is just for the pre-filled tables;  
         *          W will never call this;  
         *          Progress uses UpdateAsync()
         * */
        public static async Task<int> AddOrUpdateAsync(ISqlEntity sqlEntity)
        {
            // Stays -1 when the insert or update throws, so callers can tell a failure from a row
            // count.
            var returnVal = -1;
            if (sqlEntity == null)
            {
                throw new ArgumentNullException(nameof(sqlEntity));
            }
            try
            {
                // id 0 is taken to mean a row never saved, so it is inserted. Any other id updates
                // the existing row with that key.
                if (sqlEntity.id == 0)
                {
                    returnVal = await db.InsertAsync(sqlEntity).ConfigureAwait(false);
                }
                else
                {
                    returnVal = await db.UpdateAsync(sqlEntity).ConfigureAwait(false);
                }
            }
            catch (SQLiteException sqLiteException)
            {
                Console.WriteLine(sqLiteException.Message);
                Console.WriteLine(sqLiteException.InnerException);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }

            return returnVal;
        }

        /**
         * Just do an update.  This is used with the it's faster than running through the ...?DB modules.
         * */
        public static async Task UpdateAsync(ISqlEntity sqlEntity)
        {
            try
            {
                // Failures are logged and swallowed, so callers cannot tell that the row was not
                // saved.
                await db.UpdateAsync(sqlEntity).ConfigureAwait(false);
            }
            catch (SQLiteException sqLiteException)
            {
                Console.WriteLine(sqLiteException.Message);
                Console.WriteLine(sqLiteException.InnerException);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        /**
         * Used when running a bulk of updates like with the progress review routine;  it's
         * faster than running through the ...?DB modules.
         * */
        public static async Task UpdateAllAsync(IEnumerable<ISqlEntity> sqlEntities)
        {
            // Unlike UpdateAsync there is no catch here, so any failure reaches the caller.
            await db.UpdateAllAsync(sqlEntities).ConfigureAwait(false);
        }

        /**
         * For commands that don't return anything, like an update command
         * */
        public static void ExecuteFireAndForget(string query)
        {
            // The task is not kept, so nothing observes its completion or failure.
            Task.Run(async () => {
                await ExecuteAsync(query).ConfigureAwait(false);
            });
        }

        /**
         * For commands that don't return anything, like an update command
         * */
        public static Task<int> ExecuteAsync(string query)
        {
            // The catch only sees exceptions thrown while the call starts. Failures inside the
            // returned task reach whoever awaits it.
            try
            {
                return db.ExecuteAsync(query);
            }
            catch (SQLiteException sqLiteException)
            {
                Console.WriteLine(sqLiteException.Message);
                Console.WriteLine(sqLiteException.InnerException);
                // A caught error is reported as 1, the same value a one-row change would return.
                return Task.FromResult(1);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return Task.FromResult(1);
            }
        }

        /**
         * For commands with values bound as parameters instead of pasted into the query
         * */
        private static Task<int> ExecuteAsync(string query, params object[] args)
        {
            try
            {
                // The args fill the "?" placeholders in order, so their count and order must match
                // the query.
                return db.ExecuteAsync(query, args);
            }
            catch (SQLiteException sqLiteException)
            {
                Console.WriteLine(sqLiteException.Message);
                Console.WriteLine(sqLiteException.InnerException);
                return Task.FromResult(1);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return Task.FromResult(1);
            }
        }

        public async static Task<bool> TableExistsAsync(string tableName)
        {
            // The column list is empty for a table that does not exist, which gives false.
            return (await GetTableColumnsAsync(tableName).ConfigureAwait(false)).Any();
        }

        public async static Task DropTable(string tableName)
        {
            if (await TableExistsAsync(tableName).ConfigureAwait(false))
            {
                // The existence check first keeps this from failing on a missing table.
                await ExecuteAsync("DROP TABLE " + tableName + ";").ConfigureAwait(false);
            }
        }

        public async static Task<bool> ColumnExists(string tableName, string columnName)
        {
            return (await GetTableColumnsAsync(tableName).ConfigureAwait(false)).Any(o => o.Name == columnName);
        }

        /**
         * Get the given column type
         * */
        public async static Task<string> GetColumnType(string tableName, string columnName)
        {
            // typeof reports the storage class of the first row's value, not the declared column
            // type. An empty table gives the empty string below.
            List<string> columnInfo = await db.QueryScalarsAsync<string>($"SELECT typeof({columnName}) FROM {tableName} LIMIT 1");
            if(columnInfo.Any())
            {
                return columnInfo[0];
            }

            return "";
        }

        /**
         * Get the tables in the database
         * */
        public static Task<List<TableName>> GetTableListAsync()
        {
            // Tables whose names start with "sqlite_" are left out of the list.
            return db.QueryAsync<TableName>("SELECT name FROM sqlite_master WHERE type = 'table' AND name NOT LIKE 'sqlite_%';");
        }

        /**
         * Get the columns in a table
         * */
        public static Task<List<SQLiteConnection.ColumnInfo>> GetTableColumnsAsync(string tableName)
        {
            return db.GetTableInfoAsync(tableName);
        }

        public async static Task<List<ColumnInfo>> GetColumnInfos(string tableName)
        {
            return await db.QueryAsync<ColumnInfo>("PRAGMA table_info(" + tableName + ");").ConfigureAwait(false);
        }

        /**
         * Rename a table (no Z check, from Z, this wasn't needed, check other method)
         * */
        public async static Task RenameTableAsync(string oldTableName, string newTableName)
        {
            await ExecuteAsync($"ALTER TABLE {oldTableName} RENAME TO {newTableName};").ConfigureAwait(false);
        }

        /**
         * Rename a column in a table, but only if the old column name exists
         * */
        public async static Task RenameColumnInTableAsync(string tableName, string oldColumnName, string newColumnName)
        {
            if (newColumnName == null)
            {
                throw new ArgumentNullException(nameof(newColumnName));
            }

            // A new name of exactly "ORDER" becomes "SORTORDER". The comparison is case-sensitive,
            // so "order" passes through unchanged.
            newColumnName = newColumnName.Equals("ORDER", StringComparison.InvariantCulture) ? "SORTORDER" : newColumnName;

            if (await ColumnExists(tableName, oldColumnName).ConfigureAwait(false))
            {
                await ExecuteAsync($"ALTER TABLE {tableName} RENAME COLUMN {oldColumnName} TO {newColumnName};").ConfigureAwait(false);
            }
        }

        /**
         * For a given table, rename its columns removing the 'Z' that SwiftDatabase uses
         * */
        public static async Task RemoveZsFromTable(string tableName)
        {
            // Rebuilds the table under a name with a leading Z removed and column names passed
            // through FixColumnName. Rows are copied from a temporary copy of the old table.
            Console.WriteLine(tableName);

            var columns = await GetColumnInfos(tableName);

            // A leftover temporary table from an earlier interrupted run is dropped first so the
            // rename that follows does not collide.
            await DropTable("tmp_table_"+tableName).ConfigureAwait(false);
            await db.ExecuteAsync($"ALTER TABLE {tableName} RENAME TO tmp_table_{tableName};").ConfigureAwait(false);

            // 11/12/21 odd thing:  we have to remove the Z from the new table name, since it's only done on the
            // wta_db.transfr.final and the WikiTalk.sqlite
            var newTableName = tableName.StartsWith("Z") ? tableName.Substring(1) : tableName;
            
            var createString = "CREATE TABLE " + newTableName + " (";
            var comma = "";
            columns.ForEach(o => {
                var primaryKey = o.pk == 1 ? " PRIMARY KEY" : "";
                var notNull = o.notnull == 1 ? " NOT NULL" : "";
                var defaultVal = o.dfflt_value != null ? $" {o.dfflt_value}" : "";
                // FixColumnName receives the new table name, so its table-specific rules match on
                // names without the Z.
                createString += $"{comma} {FixColumnName(newTableName, o.name)} {o.type}{notNull}{defaultVal}{primaryKey}";
                comma = ",";
            });
            createString += ");";
            await db.ExecuteAsync(createString).ConfigureAwait(false);

            var transferDataString = "INSERT INTO " + newTableName + "(";
            comma = "";
            columns.ForEach(o => {
                transferDataString += comma + " " + FixColumnName(newTableName, o.name);
                comma = ",";
            });

            transferDataString += ") SELECT ";
            comma = "";
            columns.ForEach(o => {
                // The SELECT list uses the old names in the same order as the INSERT list of fixed
                // names, so each value lands in its renamed column.
                transferDataString += comma + " " + o.name;
                comma = ",";
            });
            transferDataString += " FROM " + "tmp_table_" + tableName;

            await db.ExecuteAsync(transferDataString).ConfigureAwait(false);

            await DropTable("tmp_table_" + tableName).ConfigureAwait(false);

            Console.WriteLine("----" + tableName);
        }

        /**
         * When doing a bulk remove of the SwiftDatabase Zs from the column names,
         * this fixes the column names
         * */
        static string FixColumnName(string tableName, string name)
        {
            Console.WriteLine(tableName + " " + name);

            // The prefix "Z_" is removed before "Z", so "Z_PK" becomes "PK" and "ZNAME" becomes
            // "NAME". "ZORDER" becomes "ORDER" here.
            var returnName = name.StartsWith("Z_") ? name.Substring(2) : (name.StartsWith("Z") ? name.Substring(1) : (name == "ZORDER") ? "'ORDER'" : name);

            // In these four tables "ORDER" is replaced by "SORTORDER" instead of being quoted.
            if(tableName == "L" || tableName == "G" || tableName == "PNORDER" || tableName == "WO")
            {
                if(name == "ZORDER")
                {
                    // NOTE: swift/objective C will not create a table with this name as a column :-(
                    // so, it needs to exist before the renaming code runs.
                    returnName = "SORTORDER";
                }
            }

            if (returnName == "ORDER")
            {
                // SQLite has a reserved word ORDER so we have to set it in quotes
                returnName = "'ORDER'";
            }

            // Per-table renames are applied after prefix removal, so in table PROG, "Z_PK" becomes
            // "PK" and then "id".
            if(tableName == "PROG" && returnName == "PK")
            {
                returnName = "id";
            }
            else if(tableName == "K" && returnName == "K")
            {
                returnName = "J";
            }
            else if (tableName == "W" && returnName == "ID")
            {
                returnName = "id";
            }

            return returnName;
        }
        
        /**
         * Add a column to a given table.  Used for putting dirty bit onto Prog table.  Assume it starts not dirty
         * */
        public async static Task AddColumnToTable(string tableName, string columnName, SqliteColumnType columnType, string defaultVal = "")
        {
            // The name is checked as given and then uppercased, so asking for "etok_dirty" when
            // "ETOK_DIRTY" exists adds nothing.
            var columnExists = await ColumnExists(tableName, columnName).ConfigureAwait(false);
            if (!columnExists)
            {
                columnExists = await ColumnExists(tableName, columnName.ToUpper()).ConfigureAwait(false);
            }

            if(columnExists)
            {
                return;
            }

            // An empty defaultVal adds no default clause. Otherwise the text is pasted in as it
            // is, so text defaults need their own quotes.
            if(defaultVal.Length == 0)
            {
                await ExecuteAsync($"ALTER TABLE {tableName} ADD COLUMN {columnName} {columnType.convertToString()};").ConfigureAwait(false);
            }
            else
            {
                await ExecuteAsync($"ALTER TABLE {tableName} ADD COLUMN {columnName} {columnType.convertToString()} default {defaultVal};").ConfigureAwait(false);
            }
        }

        public async static Task AddAutoIDToTable(string tableName, string columnList, bool alreadyHasId = false)
        {
            // This is for the progress table where there is already an id column.  It needs to be made autoincrement
            // and made the primary key;  otherwise you get an error
            // `SQL logic error on table:  A new insert would have a duplicate rowid: id`
            if (!alreadyHasId && await ColumnExists(tableName, "id").ConfigureAwait(false))
            {
                return;
            }

            await ExecuteAsync($"ALTER TABLE {tableName} RENAME TO old_{tableName};").ConfigureAwait(false);
            await ExecuteAsync($"CREATE TABLE {tableName} (id INTEGER PRIMARY KEY AUTOINCREMENT, {columnList});").ConfigureAwait(false);
            // The copy is positional. "NULL, *" lets SQLite number each row when there was no id,
            // and "*" keeps the existing ids, so columnList must match the old column order.
            await ExecuteAsync($"INSERT INTO {tableName} SELECT {(alreadyHasId ? "*" : "NULL, *")} FROM old_{tableName};").ConfigureAwait(false);
            await ExecuteAsync($"DROP TABLE old_{tableName}").ConfigureAwait(false);
        }

        /**
         * Change the type of a column. Used for the sticky bit migration.  Make sure to use 'false' for new
         * */
        public async static Task ModifyColumnType(string tableName, string columnName, string newType)
        {
            var columnInfos = await GetColumnInfos(tableName);
            // The skip check compares the first row's storage class, so an empty table never
            // matches and is always rebuilt.
            if (await GetColumnType(tableName, columnName) == newType)
            {
                return;
            }
            
            var column = columnInfos.Where(o => o.name == columnName).FirstOrDefault();
            if (column != null)
            {
                await ExecuteAsync($"ALTER TABLE {tableName} RENAME TO old_{tableName};").ConfigureAwait(false);

                // Only the in-memory column info is changed. The rebuilt table takes its types
                // from this list.
                column.type = newType;
                string columnDataString = GenerateColumnDataStringFromColumnInfos(columnInfos);
                await ExecuteAsync($"CREATE TABLE {tableName}({columnDataString})");

                string columnNameString = GenerateColumnNameStringFromColumnInfos(columnInfos);
                // Columns are copied by name in both lists, so their order stays the same across
                // the rebuild.
                await ExecuteAsync($"INSERT INTO {tableName}({columnNameString}) SELECT {columnNameString} FROM old_{tableName}");

                await ExecuteAsync($"DROP TABLE IF EXISTS old_{tableName}");
            }
        }

        static string GenerateColumnDataStringFromColumnInfos(List<ColumnInfo> columnInfos)
        {
            string returnString = "";
            string separator = "";
            columnInfos.ForEach(o => {
                var notNull = o.notnull == 1 ? " NOT NULL" : "";
                var defaultVal = o.dfflt_value != null ? $" DEFAULT {o.dfflt_value}" : "";
                var primaryKey = o.pk == 1 ? " PRIMARY KEY" : "";
                // Produces text like "id INTEGER NOT NULL PRIMARY KEY, NAME TEXT DEFAULT 0" for a
                // CREATE TABLE body.
                returnString = returnString + $"{separator}{o.name} {o.type}{notNull}{defaultVal}{primaryKey}";
                separator = ", ";
            });

            return returnString;
        }

        static string GenerateColumnNameStringFromColumnInfos(List<ColumnInfo> columnInfos)
        {
            string returnString = "";
            string separator = "";
            columnInfos.ForEach(o => {
                returnString = returnString + $"{separator}{o.name}";
                separator = ", ";
            });

            return returnString;
        }

        /**
         * Add a table
         * */
        public async static Task AddTable(string tableName, string columnList, bool autoIncrementId = true)
        {
            if (await TableExistsAsync(tableName).ConfigureAwait(false))
            {
                return;
            }

            // Without AUTOINCREMENT, SQLite can give a deleted row's id to a later insert.
            var autoIncrement = autoIncrementId ? " " + "AUTOINCREMENT" : "";

            await ExecuteAsync($"CREATE TABLE {tableName} (id INTEGER PRIMARY KEY{autoIncrement}, {columnList});").ConfigureAwait(false);
        }

        /**
         * Set datetimes with negative values to NULL
         * */
        public async static Task SetNegDateTimesToNull(string tableName, string columnName)
        {
            // Clears negative values so they are not treated as dates.
            await ExecuteAsync($"Update {tableName} set {columnName} = NULL where {columnName} < 0;").ConfigureAwait(false);
        }

        /**
         * Convert from epoch datetime (Swift) to ticks datetime (SQLitePCL)
         * */
        public async static Task ConvertEpochDatesToTicks(string tableName, string columnName)
        {
            // Each non-null value is multiplied by 10,000,000 and a fixed offset is added, so 1
            // becomes 631138823769821000. A second run would convert the values again.
            await ExecuteAsync($"Update {tableName} set {columnName} = ({columnName} * 10000000) + 631138823759821000 where {columnName} is not NULL;").ConfigureAwait(false);
        }

        #endregion
    }
}
