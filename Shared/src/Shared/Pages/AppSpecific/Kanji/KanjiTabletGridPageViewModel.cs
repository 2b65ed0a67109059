/*
 * Builds a grid of kanji grouped under JLPT title rows, used either for browsing with a search bar
 * or for a custom review where tapped kanji are collected into a quiz. The constructor starts a
 * background load of all words, the FIRSTSINGLEKJ subset and the learned progress records, then
 * sets dataLoaded; the list loaders poll that flag every 50 ms before passing the data to
 * KanjiListMaker.GetRows. A search instead rebuilds the rows through LoadData, which queries each
 * level from N5 to N1 and packs new non-kana characters eight to a row. Changes to RowDatas are
 * posted with BeginInvokeOnMainThread, and during a search on iOS rows are buffered in rowsToAdd
 * and added in one batch. Commands open the quiz, details and audio pages or run KanjiQAHelper
 * over ranges of rows.
 */
using Shared.Extensions;
using Shared.Model;
using Shared.Model.SqlEntities;
using Shared.Pages.Quizzes;
using Shared.Pages.Rows;
using Shared.Pages.ForMe.KanjiData;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Shared.Pages.AppSpecific.Kanji
{
    public class KanjiTabletGridPageViewModel : ViewModel
    {
        /// <summary>
        /// Rows bound to the grid, in display order: each level's title row is followed by the
        /// kanji rows for that level.
        /// </summary>
        public RangeObservableCollection<KanjiListRowData> RowDatas { get; } = new RangeObservableCollection<KanjiListRowData>();

        /// <summary>
        /// Picks the title row that LoadData scrolls to: 2, 3, 4 and 5 select the N4, N3, N2 and N1
        /// titles; any other value leaves the scroll target null.
        /// </summary>
        int jumpToLevel;
        KanjiTabletGridPage codeBehind;
        /// <summary>
        /// Set only after allWords, firstSingleKjWords and allLearnedProgs are all assigned, so the
        /// loaders that wait on it never pass null lists to GetRows.
        /// </summary>
        bool dataLoaded = false;
        List<W> allWords;
        List<W> firstSingleKjWords;
        List<Prog> allLearnedProgs;
        bool showQA;
        bool isCustomReviewMode;
        bool isStartCustomReviewVisible;
        /// <summary>
        /// Used as a set of characters: KanjiButtonHit adds a kanji on its first tap and removes it
        /// on the next.
        /// </summary>
        string SelectedCustomReviewKanji = "";
        /// <summary>
        /// Makes LoadData ignore a search issued while a rebuild is already running; the later
        /// search is dropped, not queued.
        /// </summary>
        bool loading;
        string instructionText;
        string searchString;
        bool isSearchBarVisible;

        /// <summary>
        /// The data load is started but not awaited, so the list loader called right after it runs
        /// before the data exists and must wait on dataLoaded itself.
        /// </summary>
        public KanjiTabletGridPageViewModel(INavigation navigation, KanjiTabletGridPage codeBehind, bool showQA, bool isCustomReviewMode) : base(navigation)
        {
            this.isCustomReviewMode = isCustomReviewMode;
            this.codeBehind = codeBehind;
            this.showQA = showQA;
            InstructionText = "Tap a kanji for more information.";

            Task.Run(async () =>
            {
                allWords = await DB.GetWords().ConfigureAwait(false);
                firstSingleKjWords = allWords.Where(o => o.FIRSTSINGLEKJ == 1).ToList();
                allLearnedProgs = await DB.GetLearnedProgs().ConfigureAwait(false);
                dataLoaded = true;
            });
            if (isCustomReviewMode == true)
            {
                LoadCustomReviewList();
            }
            else
            {
                IsSearchBarVisible = true;
                LoadHardcodedList();
            }
        }

        /// <summary>
        /// True only in a debug build running on a tablet.
        /// </summary>
        public bool IsKanjiFixerMode
        {
            get
            {
                return Global.IsDebug && Global.IsTablet;
            }
        }

        /// <summary>
        /// Toggles kj in the selection, then updates the start button. Example: with "日月" selected,
        /// tapping 日 leaves "月" and tapping 火 gives "日月火".
        /// </summary>
        public void KanjiButtonHit(string kj)
        {
            if (SelectedCustomReviewKanji.Contains(kj))
            {
                SelectedCustomReviewKanji = SelectedCustomReviewKanji.Replace(kj, "");
            }
            else
            {
                SelectedCustomReviewKanji += kj;
            }
            CheckIfCustomReviewButtonShouldBeVisible();
        }

        /// <summary>
        /// The start button is visible exactly when at least one kanji is selected.
        /// </summary>
        public void CheckIfCustomReviewButtonShouldBeVisible()
        {
            if (SelectedCustomReviewKanji.Length > 0)
            {
                IsStartCustomReviewVisible = true;
            }
            else
            {
                IsStartCustomReviewVisible = false;
            }
        }

        /// <summary>
        /// Each read returns a new Command. It keeps the learned progress records whose CLOUDUNID
        /// contains any selected character, e.g. with "日月" selected a record whose CLOUDUNID
        /// contains 月 is reviewed. The records are queried again at tap time instead of using the
        /// cached field, and the push is posted to the main thread because the awaits resume off
        /// it.
        /// </summary>
        public ICommand StartCustomReviewButtonHit
        {
            get
            {
                return new Command(async () =>
                {
                    List<char> kanjiToReviewList = SelectedCustomReviewKanji.ToList();
                    var allLearnedProgs = await DB.GetLearnedProgs().ConfigureAwait(false); 
                    var progsToReview = allLearnedProgs.Where(o => o.CLOUDUNID.ToList().Any(c => kanjiToReviewList.Contains(c))).ToList();
                    MainThread.BeginInvokeOnMainThread(async () =>
                    {
                        await Navigation.PushAsync(new QuizPage(progsToReview, true), false).ConfigureAwait(false);
                    });
                });
            }
        }

        public bool IsStartCustomReviewVisible
        {
            get
            {
                return isStartCustomReviewVisible;
            }

            set
            {
                Set(ref isStartCustomReviewVisible, value);
            }
        }

        /// <summary>
        /// Builds the custom review grid: five title rows, a wait for the background data, then
        /// GetRows with its last argument true.
        /// </summary>
        void LoadCustomReviewList()
        {
            Task.Run(async () =>
            {
                RowDatas.Clear();
                List<KanjiListRowData> titleRows = new List<KanjiListRowData>
                {
                    new KanjiListRowData("JLPT N5"),
                    new KanjiListRowData("JLPT N4"),
                    new KanjiListRowData("JLPT N3"),
                    new KanjiListRowData("JLPT N2"),
                    new KanjiListRowData("JLPT N1")
                };
                while (dataLoaded == false)
                {
                    await Task.Delay(50);
                }
                // The result is materialised with ToList and each row is posted on its own, so
                // rows reach RowDatas in the order GetRows returned them.
                KanjiListMaker.GetRows(this, titleRows, firstSingleKjWords, allLearnedProgs, true).ToList().ForEach(o =>
                {
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        RowDatas.Add(o);
                    });
                });
            });
        }

        void RunQAAndShowRowColors()
        {
        }

        /// <summary>
        /// RunQAForRows indexes RowDatas directly, so these start and count values are positions in
        /// a list that also holds the title rows; this one covers indices 1 to 6.
        /// </summary>
        public ICommand QAN5Hit
        {
            get
            {
                return new Command(() =>
                {
                    RunQAForRows(1, 6);
                });
            }
        }

        public ICommand QAN4Hit
        {
            get
            {
                return new Command(() =>
                {
                    RunQAForRows(8, 8);
                });
            }
        }

        public ICommand QAN3Hit
        {
            get
            {
                return new Command(() =>
                {
                    RunQAForRows(17, 19);
                });
            }
        }

        public ICommand QAN2Hit
        {
            get
            {
                return new Command(() =>
                {
                    RunQAForRows(37, 19);
                });
            }
        }

        public ICommand QAN1Hit
        {
            get
            {
                return new Command(() =>
                {
                    RunQAForRows(57, 15);
                });
            }
        }

        public ICommand LiveViewHit
        {
            get
            {
                return new Command(async () =>
                {
                    await Navigation.PushAsync(new KanjiTabletGridPage(Navigation, false, true), false).ConfigureAwait(false);
                });
            }
        }

        public ICommand AudioButtonHit
        {
            get
            {
                return new Command(async () =>
                {
                    await Navigation.PushAsync(new KanjiAudioChecker(), false).ConfigureAwait(false);
                });
            }
        }

        /// <summary>
        /// Copies RowDatas with ToList and takes RowCount rows from startRow; List.GetRange throws
        /// ArgumentException when that range runs past the end, for instance before the rows have
        /// loaded, and then nothing is checked. Titles of buttons 1 to 20 are collected in order,
        /// skipping null or empty ones, and each kanji is then checked one after another on the
        /// pool thread.
        /// </summary>
        void RunQAForRows(int startRow, int RowCount)
        {
            Task.Run(() =>
            {
                List<string> kjList = new List<string>();
                RowDatas.ToList().GetRange(startRow, RowCount).ForEach(o =>
                {
                    if (!string.IsNullOrEmpty(o.Button1Title))
                    {
                        kjList.Add(o.Button1Title);
                    }
                    if (!string.IsNullOrEmpty(o.Button2Title))
                    {
                        kjList.Add(o.Button2Title);
                    }
                    if (!string.IsNullOrEmpty(o.Button3Title))
                    {
                        kjList.Add(o.Button3Title);
                    }
                    if (!string.IsNullOrEmpty(o.Button4Title))
                    {
                        kjList.Add(o.Button4Title);
                    }
                    if (!string.IsNullOrEmpty(o.Button5Title))
                    {
                        kjList.Add(o.Button5Title);
                    }
                    if (!string.IsNullOrEmpty(o.Button6Title))
                    {
                        kjList.Add(o.Button6Title);
                    }
                    if (!string.IsNullOrEmpty(o.Button7Title))
                    {
                        kjList.Add(o.Button7Title);
                    }
                    if (!string.IsNullOrEmpty(o.Button8Title))
                    {
                        kjList.Add(o.Button8Title);
                    }
                    if (!string.IsNullOrEmpty(o.Button9Title))
                    {
                        kjList.Add(o.Button9Title);
                    }
                    if (!string.IsNullOrEmpty(o.Button10Title))
                    {
                        kjList.Add(o.Button10Title);
                    }
                    if (!string.IsNullOrEmpty(o.Button11Title))
                    {
                        kjList.Add(o.Button11Title);
                    }
                    if (!string.IsNullOrEmpty(o.Button12Title))
                    {
                        kjList.Add(o.Button12Title);
                    }
                    if (!string.IsNullOrEmpty(o.Button13Title))
                    {
                        kjList.Add(o.Button13Title);
                    }
                    if (!string.IsNullOrEmpty(o.Button14Title))
                    {
                        kjList.Add(o.Button14Title);
                    }
                    if (!string.IsNullOrEmpty(o.Button15Title))
                    {
                        kjList.Add(o.Button15Title);
                    }
                    if (!string.IsNullOrEmpty(o.Button16Title))
                    {
                        kjList.Add(o.Button16Title);
                    }
                    if (!string.IsNullOrEmpty(o.Button17Title))
                    {
                        kjList.Add(o.Button17Title);
                    }
                    if (!string.IsNullOrEmpty(o.Button18Title))
                    {
                        kjList.Add(o.Button18Title);
                    }
                    if (!string.IsNullOrEmpty(o.Button19Title))
                    {
                        kjList.Add(o.Button19Title);
                    }
                    if (!string.IsNullOrEmpty(o.Button20Title))
                    {
                        kjList.Add(o.Button20Title);
                    }
                });

                // Progress counter shown in InstructionText, e.g. "3/40 Finished QA for" followed
                // by the kanji just checked.
                var count = 0;
                kjList.ForEach(o =>
                {
                    count += 1;
                    // Blocks until this kanji's check finishes, so checks never overlap and the
                    // progress text advances one kanji at a time.
                    KanjiQAHelper.RunQAForKj(o).GetAwaiter().GetResult();
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        InstructionText = $"{count}/{kjList.Count} Finished QA for {o}";
                    });
                });
            });
        }

        /// <summary>
        /// Builds the browsing grid: RowDatas is cleared, the task waits for the background data,
        /// and every row from GetRows is added in a single main-thread AddRange.
        /// </summary>
        void LoadHardcodedList()
        {
            Task.Run(async () =>
            {
                MainThread.BeginInvokeOnMainThread(() => RowDatas.Clear());
                List<KanjiListRowData> titleRows = new List<KanjiListRowData>
                {
                    new KanjiListRowData("JLPT N5"),
                    new KanjiListRowData("JLPT N4"),
                    new KanjiListRowData("JLPT N3"),
                    new KanjiListRowData("JLPT N2"),
                    new KanjiListRowData("JLPT N1")
                };
                if (jumpToLevel == 2)
                {
                    var tempRow = titleRows[1];
                }
                else if (jumpToLevel == 3)
                {
                    var tempRow = titleRows[2];
                }
                else if (jumpToLevel == 4)
                {
                    var tempRow = titleRows[3];
                }
                else if (jumpToLevel == 5)
                {
                    var tempRow = titleRows[4];
                }
                while (dataLoaded == false)
                {
                    await Task.Delay(50);
                }
                var finalStuff = KanjiListMaker.GetRows(this, titleRows, firstSingleKjWords, allLearnedProgs, false);
                MainThread.BeginInvokeOnMainThread(() => RowDatas.AddRange(finalStuff));
                // Empties the iOS buffer that AddRow fills during a search.
                rowsToAdd = new List<KanjiListRowData>();
            });

        }

        /// <summary>
        /// Rebuilds the whole grid for a search, loading fresh words and progress records instead
        /// of using the cached fields.
        /// </summary>
        void LoadData(string searchString)
        {
            Task.Run(async () =>
            {
                if (loading == false)
                {
                    loading = true;
                    MainThread.BeginInvokeOnMainThread(() => RowDatas.Clear());
                    var allWords = await DB.GetWords().ConfigureAwait(false);
                    var firstSingleKjWords = allWords.Where(o => o.FIRSTSINGLEKJ == 1).ToList();
                    var allLearnedProgs = await DB.GetLearnedProgs().ConfigureAwait(false);
                    // Every kanji already placed, across all levels, is kept here, so a kanji
                    // shows only under the first level it appears in, with N5 coming first.
                    var kjList = "";
                    List<string> currentList = new List<string>();
                    KanjiListRowData rowToScrollTo = null;
                    // Levels run from N5 (i = 5) down to N1, each getting a title row and then its
                    // kanji rows.
                    for (var i = 5; i >= 1; i--)
                    {
                        var thisLevelCount = 0;
                        var titleRow = new KanjiListRowData($"JLPT N{i}");
                        if (i == 4 && jumpToLevel == 2)
                        {
                            rowToScrollTo = titleRow;
                        }
                        else if (i == 3 && jumpToLevel == 3)
                        {
                            rowToScrollTo = titleRow;
                        }
                        else if (i == 2 && jumpToLevel == 4)
                        {
                            rowToScrollTo = titleRow;
                        }
                        else if (i == 1 && jumpToLevel == 5)
                        {
                            rowToScrollTo = titleRow;
                        }
                        AddRow(titleRow);
                        var wordsForJLPTLevel = await DB.GetAllWordsForJLPTLevel(i).ConfigureAwait(false);
                        // The search is lowercased; a word stays if its English matches a whole
                        // entry (see PassesEnglishFilter) or its KJ or KShow contains the search
                        // text.
                        if (!string.IsNullOrEmpty(searchString))
                        {
                            var useSearchString = searchString.ToLower();
                            wordsForJLPTLevel = wordsForJLPTLevel.Where(o => PassesEnglishFilter(useSearchString, o.ENG) || (o.KJ != null && o.KJ.Contains(useSearchString)) || (o.KShow != null && o.KShow.Contains(useSearchString))).ToList();
                        }
                        for (var j = 0; j < wordsForJLPTLevel.Count(); j++)
                        {
                            var charArray = wordsForJLPTLevel[j].KJ.ToCharArray().ToList();
                            // Each character of the word's KJ is a candidate unless it is kana or
                            // already in kjList.
                            for (var k = 0; k < charArray.Count(); k++)
                            {
                                var kjChar = charArray[k];
                                if (!kjList.Contains(kjChar) && Helpers.KanaHelper.IsKana(kjChar) == false)
                                {
                                    // A full row is flushed before the ninth candidate is
                                    // considered, so rows hold at most eight kanji. Example: 19
                                    // new kanji at one level give rows of 8, 8 and 3.
                                    if (currentList.Count == 8)
                                    {
                                        AddRow(new KanjiListRowData(this, i, currentList, firstSingleKjWords, allLearnedProgs, isCustomReviewMode));
                                        currentList = new List<string>();
                                    }
                                    if (PassesSearchKanjiFilter(searchString, kjChar.ToString()))
                                    {
                                        kjList += $"{kjChar}";
                                        thisLevelCount += 1;
                                        currentList.Add(kjChar.ToString());
                                    }
                                }
                            }
                        }
                        // Flushes whatever is left for this level, even an empty list, so each
                        // level ends with its own row and kanji never carry over into the next
                        // level.
                        AddRow(new KanjiListRowData(this, i, currentList, firstSingleKjWords, allLearnedProgs, isCustomReviewMode));
                        currentList = new List<string>();
                    }
                    // RowsComplete only acts on iOS; on other platforms every row has already been
                    // posted by AddRow.
                    RowsComplete();
                    // Posted after every row has been posted, so the target title row is queued
                    // for insertion before the scroll request.
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        codeBehind.ScrollToRow(rowToScrollTo);
                    });
                    loading = false;
                }
            });

        }

        /// <summary>
        /// Narrows the kanji only when the search is a single character that
        /// KanaHelper.IsSingleKjWord accepts; then only that exact character passes. Example:
        /// searching 水 shows only 水, even though the words containing it would otherwise contribute
        /// their other kanji. Any other search keeps every kanji of the matching words.
        /// </summary>
        bool PassesSearchKanjiFilter(string searchString, string kjCharString)
        {
            if (string.IsNullOrEmpty(searchString))
            {
                return true;
            }
            if (searchString.Length == 1 && Helpers.KanaHelper.IsSingleKjWord(searchString) && kjCharString != searchString)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Treats the English text as a comma-separated list and matches only whole entries.
        /// Example: for "water, fluid", "water" passes by the prefix test and "fluid" by the suffix
        /// test, while "wat" fails. A middle entry needs a leading space and a trailing comma, as
        /// in " fluid, ".
        /// </summary>
        bool PassesEnglishFilter(string searchString, string givenEnglish)
        {
            if (string.IsNullOrEmpty(searchString))
            {
                return true;
            }
            searchString = searchString.ToLower();
            if (givenEnglish == searchString || givenEnglish.StartsWith(searchString + ", ") || givenEnglish.Contains(" " + searchString + ", ") || givenEnglish.EndsWith(", " + searchString))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// iOS buffer: filled by AddRow, swapped out and posted by RowsComplete.
        /// </summary>
        List<KanjiListRowData> rowsToAdd = new List<KanjiListRowData>();

        /// <summary>
        /// On iOS the row is only buffered until RowsComplete; elsewhere each row is posted to the
        /// main thread as soon as it is built.
        /// </summary>
        void AddRow(KanjiListRowData newRow)
        {
            if (Global.IsIOS)
            {
                rowsToAdd.Add(newRow);
            }
            else
            {
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    RowDatas.Add(newRow);
                });
            }
        }

        /// <summary>
        /// The list is swapped for a new one before posting, so the posted AddRange keeps its own
        /// list while later AddRow calls fill the fresh buffer.
        /// </summary>
        void RowsComplete()
        {
            if (Global.IsIOS)
            {
                var rows = rowsToAdd;
                rowsToAdd = new List<KanjiListRowData>();
                MainThread.BeginInvokeOnMainThread(() => RowDatas.AddRange(rows));
            }
        }

        /// <summary>
        /// Looks up one fixed word and pushes the details page only when that lookup returns a
        /// result or the build is a debug build; otherwise the tap does nothing.
        /// </summary>
        public void PushKanjiDetailsFireAndForget(int jlptLevel, string kj)
        {
            Task.Run(async () =>
            {
                var result = await DB.GetWord("今月", "こん.げつ").ConfigureAwait(false);
                if (result != null || Global.IsDebug == true)
                {
                    MainThread.BeginInvokeOnMainThread(async () =>
                    {
                        await Navigation.PushAsync(new KanjiDetailsPage(jlptLevel, kj), false).ConfigureAwait(false);
                    });
                }
            });
        }

        public string InstructionText
        {
            get
            {
                return instructionText;
            }

            set
            {
                Set(ref instructionText, value);
            }
        }

        public string SearchString
        {
            get
            {
                return searchString;
            }

            set
            {
                Set(ref searchString, value);
            }
        }

        public bool IsSearchBarVisible
        {
            get
            {
                return isSearchBarVisible;
            }

            set
            {
                Set(ref isSearchBarVisible, value);
            }
        }

        /// <summary>
        /// Runs LoadData with the current SearchString; a null or empty search rebuilds the full
        /// list without filtering.
        /// </summary>
        public ICommand SearchReturnKeyHit
        {
            get
            {
                return new Command(() =>
                {
                    LoadData(SearchString);
                });
            }
        }
    }
}
