/*
 * Backs a page that shows kanji in rows under JLPT N5 to N1 headings, with a search mode and a
 * custom-review selection mode. The constructor starts a background load of words and learned
 * progress into cached fields and sets dataLoaded when done; the list loaders poll that flag and
 * then hand the data to KanjiListMaker.GetRows. A search instead runs LoadData, which queries each
 * level again and builds rows of up to eight kanji itself. In custom review mode, tapped kanji
 * build up a selection string, and the start command turns it into a filtered quiz. Row changes
 * are sent to the main thread, and on iOS search rows are buffered and added in one batch.
 */
using CommunityToolkit.Maui.Core.Extensions;
using Microsoft.Maui.ApplicationModel.Communication;
using Newtonsoft.Json;
using Plugin.InAppBilling;
using Shared.Extensions;
using Shared.Helpers;
using Shared.Model;
using Shared.Model.SqlEntities;
using Shared.Pages.Quizzes;
using Shared.Pages.Rows;
using System.Windows.Input;

namespace Shared.Pages.AppSpecific.Kanji
{
    public class KanjiGridPageViewModel : ViewModel
    {
        private int jumpToLevel;
        private KanjiGridPage codeBehind;
        private bool dataLoaded;
        private List<W> allWords;
        private List<W> firstSingleKjWords;
        private List<Prog> allLearnedProgs;
        private bool showQA;
        private bool isCustomReviewMode;

        private bool isStartCustomReviewVisible;
        public bool IsStartCustomReviewVisible
        {
            get => isStartCustomReviewVisible;
            set => Set(ref isStartCustomReviewVisible, value);
        }

        /// <summary>
        /// Selected kanji joined into one string. Each tap either appends a kanji or removes it
        /// again, and the string's length decides whether the start-review button shows.
        /// </summary>
        private string SelectedCustomReviewKanji = "";
        public RangeObservableCollection<KanjiListRowData> RowDatas { get; } = new RangeObservableCollection<KanjiListRowData>();

        /// <summary>
        /// The data preload and the list load run at the same time; the list loader waits on
        /// dataLoaded, so the cached fields are only read after the preload has filled them.
        /// </summary>
        public KanjiGridPageViewModel(INavigation navigation, KanjiGridPage codeBehind, bool showQA, bool isCustomReviewMode, List<Prog> allLearnedWords) : base(navigation)
        {
            this.isCustomReviewMode = isCustomReviewMode;
            this.codeBehind = codeBehind;
            this.showQA = showQA;

            //Preload data
            InstructionText = isCustomReviewMode ? "Select Kanji For Review" : "Tap a kanji for more information.";
            InstructionTextColor = Theme.FlatOrange;
            Task.Run(async () =>
            {
                allWords = await DB.GetWords().ConfigureAwait(false);
                firstSingleKjWords = allWords.Where(o => o.FIRSTSINGLEKJ == 1).ToList();
                allLearnedProgs = await DB.GetLearnedProgs().ConfigureAwait(false);

                // Set last, after all three cached fields are assigned, because the loaders treat
                // it as the signal that those fields are ready.
                dataLoaded = true;
            });

            // Custom review mode hides the search bar and loads the selectable list; the other
            // mode shows the search bar and loads the fixed JLPT list.
            if (isCustomReviewMode == true)
            {
                LoadCustomReviewList();
                return;
            }
            else
            {
                IsSearchBarVisible = true;
                LoadHardcodedList();
            }
        }


        public bool IsKanjiFixerMode
        {
            get
            {
                // True only in a debug build running on a tablet.
                return Global.IsDebug && Global.IsTablet;
            }
        }


        /// <summary>
        /// Toggles membership: with an empty selection, tapping 日 gives "日", and tapping 日 again
        /// gives "" and hides the start button. Replace removes every occurrence of kj, not only
        /// the first.
        /// </summary>
        public void KanjiButtonHit(string kj)
        {
            if (SelectedCustomReviewKanji.Contains(kj))
            {
                SelectedCustomReviewKanji = SelectedCustomReviewKanji.Replace(kj, "");
            }
            else
            {
                SelectedCustomReviewKanji = SelectedCustomReviewKanji + kj;
            }

            CheckIfCustomReviewButtonShouldBeVisible();
        }

        public void CheckIfCustomReviewButtonShouldBeVisible()
        {
            if (SelectedCustomReviewKanji.Length > 0)
            {
                IsStartCustomReviewVisible = true;
                return;
            }

            IsStartCustomReviewVisible = false;
        }

        public ICommand StartCustomReviewButtonHit
        {
            // A new Command is built on each get. It matches character by character, so with "日月"
            // selected, any learned prog whose CLOUDUNID contains 日 or 月 is kept.
            get => new Command(async () =>
            {
                var kanjiToReviewList = SelectedCustomReviewKanji.ToList();

                //Get progs
                var progsToReview = await DB.GetLearnedProgs().ConfigureAwait(false);

                //Keep progs that contain a selected kanji
                var filteredProgs = progsToReview.Where(o =>
                {
                    return o.CLOUDUNID.ToList().Any(c => kanjiToReviewList.Contains(c));
                });

                var finalProgsToReview = filteredProgs.ToList();
                // The filter and the database call run off the UI thread, so the push onto the
                // navigation stack is marshalled back to the main thread.
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    await Navigation.PushAsync(new QuizPage(finalProgsToReview, true), false).ConfigureAwait(false);
                });
            });
        }

        /// <summary>
        /// Clears, waits for the preload, then adds the rows built by KanjiListMaker in custom
        /// review mode, one main-thread dispatch per row.
        /// </summary>
        private void LoadCustomReviewList()
        {
            Task.Run(async () =>
            {
                RowDatas.Clear();

                var titleRows = new List<KanjiListRowData>()
                {
                    new KanjiListRowData("JLPT N5"),
                    new KanjiListRowData("JLPT N4"),
                    new KanjiListRowData("JLPT N3"),
                    new KanjiListRowData("JLPT N2"),
                    new KanjiListRowData("JLPT N1")
                };

                // Polls every 50 ms until the constructor's background load has set dataLoaded.
                while (dataLoaded == false)
                {
                    await Task.Delay(50);
                }
                var kanjiLists = KanjiListMaker.GetRows(this, titleRows, firstSingleKjWords, allLearnedProgs, isCustomReviewMode);
                kanjiLists.ToList().ForEach(o =>
                {
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        RowDatas.Add(o);
                    });
                });
            });
        }

        private void RunQAAndShowRowColors()
        {
        }

        /// <summary>
        /// Each QA command covers a fixed slice of RowDatas, given as start row and row count; for
        /// example, the N4 command covers rows 15 through 34.
        /// </summary>
        public ICommand QAN5Hit
        {
            get => new Command(() =>
            {
                RunQAForRows(0, 15);
            });
        }

        public ICommand QAN4Hit
        {
            get => new Command(() =>
            {
                RunQAForRows(15, 20);
            });
        }

        public ICommand QAN3Hit
        {
            get => new Command(() =>
            {
                RunQAForRows(35, 47);
            });
        }

        public ICommand QAN2Hit
        {
            get => new Command(() =>
            {
                RunQAForRows(82, 49);
            });
        }

        public ICommand QAN1Hit
        {
            get => new Command(() =>
            {
                RunQAForRows(0, 15);
            });
        }


        /// <summary>
        /// Opens a fresh grid page without QA and outside custom review mode, passing no learned
        /// progs.
        /// </summary>
        public ICommand LiveViewHit
        {
            get => new Command(async () =>
            {
                await Navigation.PushAsync(new KanjiGridPage(Navigation, false, false, null), false).ConfigureAwait(false);
            });
        }

        /// <summary>
        /// Takes RowCount rows starting at startRow from a snapshot of RowDatas, so startRow plus
        /// RowCount must not exceed the current row count or GetRange throws. It gathers the
        /// non-empty titles of buttons 1 to 8 from each row in order, then runs QA on each kanji
        /// one after another, blocking until each finishes.
        /// </summary>
        private void RunQAForRows(int startRow, int RowCount)
        {
            Task.Run(() =>
            {
                var kjList = new List<string>();
                RowDatas.ToList().GetRange(startRow, RowCount).ForEach(o =>
                {
                    if (string.IsNullOrEmpty(o.Button1Title) == false)
                    {
                        kjList.Add(o.Button1Title);
                    }

                    if (string.IsNullOrEmpty(o.Button2Title) == false)
                    {
                        kjList.Add(o.Button2Title);
                    }

                    if (string.IsNullOrEmpty(o.Button3Title) == false)
                    {
                        kjList.Add(o.Button3Title);
                    }

                    if (string.IsNullOrEmpty(o.Button4Title) == false)
                    {
                        kjList.Add(o.Button4Title);
                    }

                    if (string.IsNullOrEmpty(o.Button5Title) == false)
                    {
                        kjList.Add(o.Button5Title);
                    }

                    if (string.IsNullOrEmpty(o.Button6Title) == false)
                    {
                        kjList.Add(o.Button6Title);
                    }

                    if (string.IsNullOrEmpty(o.Button7Title) == false)
                    {
                        kjList.Add(o.Button7Title);
                    }

                    if (string.IsNullOrEmpty(o.Button8Title) == false)
                    {
                        kjList.Add(o.Button8Title);
                    }
                });

                var count = 0;
                kjList.ForEach(o =>
                {
                    count++;
                    ForMe.KanjiData.KanjiQAHelper.RunQAForKj(o).GetAwaiter().GetResult();
                    // Progress text is updated on the main thread after each kanji's QA completes.
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        InstructionText = $"{count}/{kjList.Count} Finished QA for {o}";
                    });
                });
            });
        }

        /// <summary>
        /// Clears the rows on the main thread, waits for the preload, then adds every row from
        /// KanjiListMaker in a single AddRange. It then resets the iOS buffer.
        /// </summary>
        private void LoadHardcodedList()
        {
            Task.Run(async () =>
            {
                MainThread.BeginInvokeOnMainThread(() => RowDatas.Clear());

                var titleRows = new List<KanjiListRowData>()
                {
                    new KanjiListRowData("JLPT N5"),
                    new KanjiListRowData("JLPT N4"),
                    new KanjiListRowData("JLPT N3"),
                    new KanjiListRowData("JLPT N2"),
                    new KanjiListRowData("JLPT N1")
                };

                if (jumpToLevel == 2)
                {
                    var level = titleRows[1];
                }

                if (jumpToLevel == 3)
                {
                    var level = titleRows[2];
                }

                if (jumpToLevel == 4)
                {
                    var level = titleRows[3];
                }

                if (jumpToLevel == 5)
                {
                    var level = titleRows[4];
                }

                while (dataLoaded == false)
                {
                    await Task.Delay(50);
                }

                var kanjiLists = KanjiListMaker.GetRows(this, titleRows, firstSingleKjWords, allLearnedProgs, isCustomReviewMode);

                MainThread.BeginInvokeOnMainThread(() => RowDatas.AddRange(kanjiLists));
                rowsToAdd = new List<KanjiListRowData>();
            });
        }

        /// <summary>
        /// The loading flag makes a search that arrives during a running load a no-op; it is
        /// dropped, not queued. Unlike the other loaders, this one fetches its own fresh copies of
        /// the words and learned progs rather than reading the cached fields.
        /// </summary>
        private void LoadData(string searchString)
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
                    // Holds every kanji already placed, across all levels, so a kanji appears only
                    // under the first level (from N5 downward) where it occurs.
                    var kjList = "";
                    var currentList = new List<string>();

                    KanjiListRowData rowToScrollTo = null;

                    // Levels run from 5 down to 1, so N5 comes first. jumpToLevel n picks the
                    // N(6-n) heading to scroll to, for example 3 picks N3; any other value leaves
                    // rowToScrollTo null.
                    for (var i = 5; i >= 1; i--)
                    {
                        var thisLevelCount = 0;
                        var anotherRow = new KanjiListRowData($"JLPT N{i}");
                        if (i == 4 && jumpToLevel == 2)
                        {
                            rowToScrollTo = anotherRow;
                        }

                        if (i == 3 && jumpToLevel == 3)
                        {
                            rowToScrollTo = anotherRow;
                        }

                        if (i == 2 && jumpToLevel == 4)
                        {
                            rowToScrollTo = anotherRow;
                        }

                        if (i == 1 && jumpToLevel == 5)
                        {
                            rowToScrollTo = anotherRow;
                        }

                        AddRow(anotherRow);
                        var wordsForLevel = await DB.GetAllWordsForJLPTLevel(i).ConfigureAwait(false);

                        // The lowercased search text is matched against the English gloss list,
                        // the KJ text and the KShow text; a word is kept if any of the three
                        // match.
                        if (string.IsNullOrEmpty(searchString) == false)
                        {
                            var useSearchString = searchString.ToLower();
                            wordsForLevel = wordsForLevel.Where(o =>
                            {
                                return PassesEnglishFilter(useSearchString, o.ENG) || (o.KJ != null && o.KJ.Contains(useSearchString)) || (o.KShow != null && o.KShow.Contains(useSearchString));
                            }).ToList();
                        }

                        for (int wordIndex = 0; wordIndex < wordsForLevel.Count(); wordIndex++)
                        {
                            var kj = wordsForLevel[wordIndex].KJ;

                            // Each character of the word is treated on its own; kana are skipped,
                            // so only kanji characters fill the grid.
                            var kjs = kj.ToCharArray().ToList();
                            for (int kjIndex = 0; kjIndex < kjs.Count(); kjIndex++)
                            {
                                var singleKj = kjs[kjIndex];

                                if (kjList.Contains(singleKj) == false && !KanaHelper.IsKana(singleKj))
                                {
                                    // The full-row check runs before the new kanji is added, so a
                                    // row is emitted only when a ninth new kanji arrives. For
                                    // example, 20 kanji at one level yield rows of 8 and 8, and
                                    // the final 4 go into the row added after the loop.
                                    if (currentList.Count == 8)
                                    {
                                        AddRow(new KanjiListRowData(this, i, currentList, firstSingleKjWords, allLearnedProgs, isCustomReviewMode));
                                        currentList = new List<string>();
                                    }

                                    if (PassesSearchKanjiFilter(searchString, singleKj.ToString()))
                                    {
                                        kjList = kjList + singleKj;
                                        thisLevelCount = thisLevelCount + 1;
                                        currentList.Add(singleKj.ToString());
                                    }
                                }
                            }
                        }

                        // Flushes whatever is left for this level as its last row, even when that
                        // list is empty.
                        AddRow(new KanjiListRowData(this, i, currentList, firstSingleKjWords, allLearnedProgs, isCustomReviewMode));
                        currentList = new List<string>();
                    }

                    // Flushes the iOS buffer before scrolling; on other platforms every row was
                    // already dispatched as it was made.
                    RowsComplete();
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        codeBehind.ScrollToRow(rowToScrollTo);
                    });

                    loading = false;
                }
            });
        }

        /// <summary>
        /// A search that is a single character accepted by KanaHelper.IsSingleKjWord keeps only
        /// that exact kanji; for example, a search for 日 keeps 日 and drops every other kanji. Any
        /// other search keeps all kanji.
        /// </summary>
        private bool PassesSearchKanjiFilter(string searchString, string kjCharString)
        {
            if (string.IsNullOrEmpty(searchString))
            {
                return true;
            }

            if (searchString.Length == 1 && KanaHelper.IsSingleKjWord(searchString) && kjCharString != searchString)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Matches the search as a whole item of a comma-separated English list. With givenEnglish
        /// "sun, day", a search for "day" matches through the last-item check, but "da" and "days"
        /// do not. Only the search text is lowercased here.
        /// </summary>
        private bool PassesEnglishFilter(string searchString, string givenEnglish)
        {
            if (string.IsNullOrEmpty(searchString))
            {
                return true;
            }

            searchString = searchString.ToLower();

            //Exact match
            if (givenEnglish == searchString)
            {
                return true;
            }

            //First in list match
            if (givenEnglish.StartsWith(searchString + ", "))
            {
                return true;
            }

            //Middle match
            if (givenEnglish.Contains(" " + searchString + ", "))
            {
                return true;
            }

            //Last in list match
            if (givenEnglish.EndsWith(", " + searchString))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// On iOS, rows are collected in rowsToAdd for one later AddRange in RowsComplete; on other
        /// platforms, each row is added at once through its own main-thread dispatch.
        /// </summary>
        private void AddRow(KanjiListRowData newRow)
        {
            if(Global.IsIOS)
            {
                rowsToAdd.Add(newRow);
                return;
            }

            MainThread.BeginInvokeOnMainThread(() => RowDatas.Add(newRow));
        }

        private void RowsComplete()
        {
            if(Global.IsIOS)
            {
                // The buffer is swapped out before dispatching, so the main-thread lambda works on
                // the old list while new rows go into a fresh one.
                var rows = rowsToAdd;
                rowsToAdd = new List<KanjiListRowData>();
                MainThread.BeginInvokeOnMainThread(() => RowDatas.AddRange(rows));
            }
        }

        /// <summary>
        /// Navigates to the kanji details page only when DB.GetWord returns a word for the fixed
        /// kanji and reading pair, or when running a debug build. Otherwise it returns without
        /// feedback.
        /// </summary>
        public void PushKanjiDetailsFireAndForget(string kj)
        {
            Task.Run(async () =>
            {
                var checkWord = await DB.GetWord("今月", "こん.げつ").ConfigureAwait(false);
                if (checkWord == null && !Global.IsDebug)
                {
                    return;
                }

                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    // The details page is given -1 together with the tapped kanji, and it is
                    // pushed from the main thread.
                    await Navigation.PushAsync(new KanjiDetailsPage(-1, kj), false).ConfigureAwait(false);
                });
            });
        }

        private string instructionText;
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

        private Color instructionTextColor;
        public Color InstructionTextColor
        {
            get
            {
                return instructionTextColor;
            }
            set
            {
                Set(ref instructionTextColor, value);
            }
        }

        /// <summary>
        /// Set while LoadData runs, so overlapping searches do not clear and fill RowDatas at the
        /// same time.
        /// </summary>
        private bool loading;
        private string searchString;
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

        private bool isSearchBarVisible;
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

        public ICommand SearchReturnKeyHit
        {
            // The search runs only when the return key is pressed, not while the text is edited.
            get => new Command(() =>
            {
                LoadData(SearchString);
            });
        }

        /// <summary>
        /// iOS-only buffer filled by AddRow and drained by RowsComplete. LoadHardcodedList also
        /// resets it.
        /// </summary>
        private List<KanjiListRowData> rowsToAdd = new List<KanjiListRowData>();
    }
}
