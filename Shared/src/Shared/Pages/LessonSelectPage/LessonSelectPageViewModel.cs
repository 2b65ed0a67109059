/*
 * Backs the lesson list for one level, filling RowDatas with the level's groups plus three blank
 * spacer rows, then running a background loop once a minute. Each pass starts a server sync,
 * recomputes every row's lock state and status (Locked, Ready To Learn!, Learned) and rebuilds the
 * review lists behind up to four center buttons. Every button's visible text doubles as its action
 * key, since the tap handler matches that text against the title constants and chartButtonTitle.
 * pauseUiUpdates is set whenever a quiz or grid page is pushed, which stops review results from
 * reaching the UI, and RefreshUI clears it. Global.IsProgressRefreshLoopRunning keeps a single
 * loop alive across instances.
 */
using System.Windows.Input;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Shared.EventArguments;
using Shared.Extensions;
using Shared.Model;
using Shared.Model.SqlEntities;
using Shared.Pages.Charts;
using Shared.Pages.Quizzes;
using Shared.Pages.Rows;
using Shared.Server;
using Microsoft.Maui.ApplicationModel;

namespace Shared.Pages;

public class LessonSelectPageViewModel : ViewModel
{
    /// <summary>
    /// These strings are both the button labels and the keys SeguePerReviewButtonTitle compares
    /// against, so editing one changes the label and the dispatch together.
    /// </summary>
    private const string KanjiCustomReviewTitle = "Custom Review";
    private const string RegReviewAllButtonTitle = "Review All";
    private const string RegReviewButtonTitle = "Review Past Due";
    private const string HandsFreeReviewButtonTitle = "Hands Free Review";

    private readonly int levelPk;
    private readonly int levelNum;

    private readonly Color levelColor;

    /// <summary>
    /// Makes the auto-scroll to the ready-to-learn row happen once per visit; cleared in
    /// CodeToRunBeforePoppingView.
    /// </summary>
    private bool didScrollToReadyToLearn;
    private string chartButtonTitle = string.Empty;
    /// <summary>
    /// Re-entry guard so overlapping CheckProgressDataFireAndForget calls skip instead of running
    /// two progress passes at once.
    /// </summary>
    private bool checkingProgressData;
    /// <summary>
    /// Re-entry guard for CheckReviewStatusFireAndForget, set for the duration of one review-status
    /// pass.
    /// </summary>
    private bool checkingPastDue;
    /// <summary>
    /// Per-instance stop flag, so this page's loop ends even if a later page turns the shared
    /// global flag back on.
    /// </summary>
    private bool progressLoopStopped;

    /// <summary>
    /// True while a quiz or grid page is pushed on top, which stops review-status callbacks from
    /// changing the buttons; RefreshUI clears it.
    /// </summary>
    private bool pauseUiUpdates;

    /// <summary>
    /// Learned progs of this level after the conj filter; feeds Review All, the kanji custom review
    /// and button visibility.
    /// </summary>
    private List<Prog> allLearnedProgs = new();

    /// <summary>
    /// The first row in list order found to need learning on the current pass, or null; reset at
    /// the start of each UpdateGroupProgress.
    /// </summary>
    private LessonRowData readyToLearnLesson;

    /// <summary>
    /// Subset of allLearnedProgs whose next review date in either direction has passed; passed to
    /// the Review Past Due quiz.
    /// </summary>
    private List<Prog> progsThatNeedReview = new();

    /// <summary>
    /// Row heights of 0 collapse the second to fourth button rows, and ShowReviewButtons sets 35
    /// for each row it fills.
    /// </summary>
    private int secondButtonRowHeight;
    private int thirdButtonRowHeight;
    private int forthButtonRowHeight;

    private bool showReviewAll = false;
    private bool showChartButton = false;
    private bool showRegularReviewButton = false;
    private bool showHandsFreeReviewButton = false;

    private bool isBottomCenterButtonVisible;
    private bool isFirstCenterButtonVisible;
    private bool isSecondCenterButtonVisible;
    private bool isThirdCenterButtonVisible;
    private bool isForthCenterButtonVisible;

    private string? firstCenterButtonText;
    private string? secondCenterButtonText;
    private string? thirdCenterButtonText;
    private string? forthCenterButtonText;
    private string? bottomCenterButtonText;

    private Color firstCenterButtonTextColor;
    private Color secondCenterButtonTextColor;
    private Color thirdCenterButtonTextColor;
    private Color forthCenterButtonTextColor;

    /// <summary>
    /// LoadData runs on a worker thread and is not awaited, so the constructor returns before
    /// RowDatas is filled and before the refresh loop starts.
    /// </summary>
    public LessonSelectPageViewModel(INavigation navigation, int levelPk, int levelNum, Color levelColor) : base(navigation)
    {
        loggerViewDescription = "Lesson Select Page";
        Global.ActivityLogger.LogPageSegue(loggerViewDescription, "Constructing");

        this.levelNum = levelNum;
        this.levelPk = levelPk;
        this.levelColor = levelColor;
        DB.GetSettings();

        Task.Run(async () =>
        {
            await LoadData();
            Global.ActivityLogger.LogPageSegue(loggerViewDescription, "Data Loaded 10");
        });
    }

    /// <summary>
    /// Group rows followed by three blank spacer rows with sortOrder -1.
    /// </summary>
    public RangeObservableCollection<LessonRowData> RowDatas { get; } = new();

    /// <summary>
    /// Invoked on the main thread with the ready-to-learn row so the view can scroll to it.
    /// </summary>
    public Action<ScrollToRowEventArgs>? OnScrollToRow { get; set; }

    /// <summary>
    /// Clears the pause first so the review-status callback this starts is allowed to update the
    /// buttons, then runs a progress pass directly.
    /// </summary>
    public async Task RefreshUI()
    {
        pauseUiUpdates = false;
        CheckReviewStatusFireAndForget();
        await UpdateGroupProgress();
    }

    public bool IsKanjiGridButtonVisible => Global.IsKanji;

    public int SecondButtonRowHeight
    {
        get => secondButtonRowHeight;
        set => Set(ref secondButtonRowHeight, value);
    }

    public int ThirdButtonRowHeight
    {
        get => thirdButtonRowHeight;
        set => Set(ref thirdButtonRowHeight, value);
    }

    public int ForthButtonRowHeight
    {
        get => forthButtonRowHeight;
        set => Set(ref forthButtonRowHeight, value);
    }

    /// <summary>
    /// Rows start with gray circles until the first progress pass colors them.
    /// </summary>
    private async Task LoadData()
    {
        List<G> groups = (await DB.GetGroupsForLevelPk(levelPk)).ToList();

        groups.ForEach(o => o.circleColor = Colors.Gray);

        var lessonRowsTemp = new List<LessonRowData>();
        groups.ForEach(o => lessonRowsTemp.Add(new LessonRowData(this, o)));
        // Spacer rows have no owner and sortOrder -1, so CheckGroupProgress never writes a status
        // to them and they stay blank.
        lessonRowsTemp.Add(new LessonRowData(null, new G { iconChar = " ", circleColor = Colors.Transparent, sortOrder = -1, status = "" }));
        lessonRowsTemp.Add(new LessonRowData(null, new G { iconChar = " ", circleColor = Colors.Transparent, sortOrder = -1, status = "" }));
        lessonRowsTemp.Add(new LessonRowData(null, new G { iconChar = " ", circleColor = Colors.Transparent, sortOrder = -1, status = "" }));

        RowDatas.AddRange(lessonRowsTemp);
        // Started only after the rows are added, so the loop's first pass has rows to check.
        StartProgressChecks();
    }

    public void RowSelected(LessonRowData selectedLessonRowData)
    {
        Global.ActivityLogger.LogPageSegue(loggerViewDescription, "row selected: " + selectedLessonRowData.DetailTitle);

        // The rate-me prompt replaces navigation for that tap: it applies to lessons with
        // sortOrder above 1 once the first lesson is completed and RATEMESHOWN is still 0, and the
        // lesson does not open.
        if (selectedLessonRowData.g.sortOrder > 1 && DB.GetSettings().RATEMESHOWN == 0 && DB.GetSettings().FIRSTLESSONCOMPLETED == 1)
        {
            ShowRateMe();
            return;
        }

        if (selectedLessonRowData.Locked)
        {
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                await Navigation.PushAsync(new PurchasePage(this, levelNum), false);
            });
        }
        else
        {
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                // Paused before pushing so review checks finishing while the quiz is open leave
                // the buttons alone.
                pauseUiUpdates = true;
                await Navigation.PushAsync(new QuizPage(selectedLessonRowData.g), false);
            });
        }
    }

    private void ShowRateMe()
    {
        #nullable disable
        Task.Run(async () =>
        {
            await DB.SetRateMeShown();
            await Global.Singleton.ShowAndroidRateMe();
        });
        #nullable restore
    }

    public void StartProgressChecks()
    {
        // The global flag is shared across instances, so a second page does not start a second
        // loop while one is running.
        if (!Global.IsProgressRefreshLoopRunning)
        {
            Global.IsProgressRefreshLoopRunning = true;
#nullable disable
            Task.Run(async () =>
            {
                // Each pass starts the sync, the review check and the progress check without
                // waiting for them, then sleeps one minute (60000 ms); after a pop the loop exits
                // at its next check, up to a minute later.
                while (Global.IsProgressRefreshLoopRunning && !progressLoopStopped)
                {
                    _ = ServerProgressHelper.SyncFireAndForget();
                    CheckReviewStatusFireAndForget();
                    CheckProgressDataFireAndForget();

                    await Task.Delay(60000);
                }
            });
#nullable restore
        }
    }

    public async Task UpdateGroupProgress()
    {
        // Cleared so this pass can pick the first row needing learning again, for example after a
        // lesson was completed.
        readyToLearnLesson = null;
        SETTINGS settings = DB.GetSettings();
        // Rows are checked one after another and each check blocks until done, so their
        // main-thread status callbacks are queued in row order and the first row needing learning
        // claims readyToLearnLesson.
        RowDatas.ToList().ForEach(o => CheckGroupProgress(o, settings).GetAwaiter().GetResult());
        // readyToLearnLesson is assigned inside those queued main-thread callbacks, so it is read
        // only after this short wait.
        await Task.Delay(100);
        // No scroll when the ready row is already the first row, or when a scroll already happened
        // during this visit.
        if (!didScrollToReadyToLearn && readyToLearnLesson != null && RowDatas != null && RowDatas.Count > 0 && readyToLearnLesson != RowDatas[0])
        {
            await Task.Run(async () =>
            {
                await Task.Delay(10);
                MainThread.BeginInvokeOnMainThread(() => { OnScrollToRow?.Invoke(new ScrollToRowEventArgs(readyToLearnLesson)); });
            });

            didScrollToReadyToLearn = true;
        }
    }

    public void CheckProgressDataFireAndForget()
    {
        Task.Run(async () =>
        {
            // If a pass is already running, this call does nothing rather than queueing another.
            if (!checkingProgressData)
            {
                checkingProgressData = true;
                await UpdateGroupProgress();
                checkingProgressData = false;
            }
        });
    }

    private async Task CheckGroupProgress(LessonRowData lessonRowData, SETTINGS settings)
    {
        // Reset on every pass so a purchase made since the last pass unlocks the row.
        lessonRowData.Locked = false;
        var anyNeedsLearned = false;

        // FirstLockedLessonForLevel returns 3, so under the paywall rows with sortOrder 1 and 2
        // stay free and rows from 3 up lock unless the matching PURCH flag is 1; for example,
        // levelPk 4 with PURCH4 = 0 locks them.
        if (Global.MonetizationStrat == MonetizationStrat.Paywall && lessonRowData.g.sortOrder >= FirstLockedLessonForLevel(lessonRowData.g.l))
        {
            if (Global.IsKorean)
            {
                // In Korean builds every level is gated by PURCH1.
                lessonRowData.Locked = (settings.PURCH1 != 1);
            }
            else
            {
                switch (levelPk)
                {
                    case 1:
                        lessonRowData.Locked = (settings.PURCH1 != 1);
                        break;
                    case 2:
                        lessonRowData.Locked = (settings.PURCH2 != 1);
                        break;
                    case 3:
                        lessonRowData.Locked = (settings.PURCH3 != 1);
                        break;
                    case 4:
                        lessonRowData.Locked = (settings.PURCH4 != 1);
                        break;
                    case 5:
                        lessonRowData.Locked = (settings.PURCH5 != 1);
                        break;
                    case 6:
                        lessonRowData.Locked = (settings.PURCH6 != 1);
                        break;
                    case 7:
                        lessonRowData.Locked = (settings.PURCH7 != 1);
                        break;
                    default:
                        // Under the paywall, a levelPk outside 1 to 7 always locks rows from
                        // sortOrder 3 up.
                        lessonRowData.Locked = true;
                        break;
                }
            }
        }

        // Locked rows skip the lookup entirely, and gram and conj rows never set anyNeedsLearned,
        // so unless locked they show Learned.
        if (!lessonRowData.Locked)
        {
            // A word row needs learning if any word's prog is at level 0 in either direction; a
            // missing prog throws on member access and the catch skips it, so that word does not
            // count.
            if (lessonRowData.g.gType == "voc" || lessonRowData.g.gType == "word")
            {
                List<W> words = await DB.GetWords(lessonRowData.g.pk);
                if (words != null)
                {
                    words.ForEach(w =>
                    {
                        try
                        {
                            Prog prog = DB.GetProg(w.PROG).GetAwaiter().GetResult();
                            if (prog.ETOK_LEVEL == 0 || prog.KTOE_LEVEL == 0)
                            {
                                anyNeedsLearned = true;
                            }
                        }
                        catch (Exception)
                        {
							// ignored
						}
                    });
                }
            }
            else if (lessonRowData.g.gType == "gram")
            {
                // ignored
            }
            else if ((Global.IsKanji || lessonRowData.g.gType == "kj"))
            {
                // Also reached by every other row type when Global.IsKanji is true, so in kanji
                // builds conj and kana rows take this path; only ETOK_LEVEL counts, and a null
                // prog is skipped by the null-conditional.
                List<W> words = await DB.GetWords(lessonRowData.g.pk);
                if (words != null)
                {
                    words.ForEach((w) =>
                    {
                        if (DB.GetProg(w.PROG).GetAwaiter().GetResult()?.ETOK_LEVEL == 0) anyNeedsLearned = true;
                    });
                }
            }
            else if (lessonRowData.g.gType == "conj")
            {
                // ignored
            }
            else if (lessonRowData.g.gType == "kana")
            {
                // Kana rows count as needing learning when any prog is at level 0, and also when
                // no kana has a prog at all, for example an empty list or missing progress
                // records.
                List<K> kanas = await DB.GetKanas(lessonRowData.g.pk);
                var anyProgsFound = false;
                if (kanas != null)
                {
                    kanas.ForEach(k =>
                    {
                        try
                        {
                            Prog prog = DB.GetProg(k.PROG).GetAwaiter().GetResult();

                            if (prog != null)
                            {
                                anyProgsFound = true;
                                if (prog.ETOK_LEVEL == 0 || prog.KTOE_LEVEL == 0)
                                {
                                    anyNeedsLearned = true;
                                }
                            }
                        }
                        catch (Exception)
                        {
							// ignored
						}
                    });
                }

                if (!anyProgsFound)
                {
                    anyNeedsLearned = true;
                }
            }
        }

        // The status is chosen on the main thread, which is also where readyToLearnLesson is read
        // and claimed.
        MainThread.BeginInvokeOnMainThread(() =>
        {
            var status = "";
            Color circleColor = Colors.Gray;
            Color statusColor = Colors.Transparent;
            if (lessonRowData.Locked)
            {
                status = "Locked";
                statusColor = Colors.Gray;
                circleColor = Colors.Gray;
            }
            else if (anyNeedsLearned)
            {
                // Only the first row needing learning is marked Ready To Learn!; later ones keep
                // an empty status and a gray circle.
                if (readyToLearnLesson == null)
                {
                    status = "Ready To Learn!";
                    statusColor = Theme.FlatBrightGreen;
                    circleColor = levelColor;
                    readyToLearnLesson = lessonRowData;
                }
            }
            else
            {
                status = "Learned";
                statusColor = Colors.Gray;
                circleColor = levelColor;
            }

            // Rows with sortOrder 0 or below, including the spacer rows, are never restyled.
            if (lessonRowData.g.sortOrder > 0)
            {
                lessonRowData.g.status = status;
                lessonRowData.g.statusColor = statusColor;
                lessonRowData.g.circleColor = circleColor;
                lessonRowData.StatusChanged();
            }
        });
    }

    private int FirstLockedLessonForLevel(int lvl)
    {
        // Returns 3 for every level, so lvl has no effect.
        return 3;
    }

    public override void CodeToRunBeforePoppingView()
    {
        // Clearing both the shared flag and this instance's stop flag ends the loop after its
        // current delay, and a later page can then start a fresh loop.
        Global.LessonListExited();
        didScrollToReadyToLearn = false;
        base.CodeToRunBeforePoppingView();
        Global.IsProgressRefreshLoopRunning = false;
        progressLoopStopped = true;
    }

    public void CheckReviewStatusFireAndForget()
    {
        Task.Run(async () =>
        {
            // Skipped entirely if the previous review pass has not finished.
            if (!checkingPastDue)
            {
                checkingPastDue = true;
                // Only next-review dates after this cutoff count, so default DateTime values (year
                // 1) are never treated as past due.
                var minDateTime = new DateTime(2007, 1, 1);
                allLearnedProgs = await DB.GetLearnedProgsInLevel(levelPk);
                // Conj progs are dropped when either ETOK_LEVEL or GRAM_LEVEL equals 10, and progs
                // of every other type are kept.
                allLearnedProgs = allLearnedProgs
                    .Where(o => o.GetProgType() != ProgType.conj || ((o.ETOK_LEVEL != 10) && (o.GRAM_LEVEL != 10))).ToList();

                // For example, a learned prog whose KTOE_NEXTR was yesterday is included, while
                // one with both dates left at default is not.
                progsThatNeedReview = allLearnedProgs.Where(o => (o.KTOE_NEXTR > minDateTime && o.KTOE_NEXTR < DateTime.Now) || (o.ETOK_NEXTR > minDateTime && o.ETOK_NEXTR < DateTime.Now)).ToList();

                Console.WriteLine("*******************************************************************************************");
                Console.WriteLine($"needs review count: {progsThatNeedReview.Count}");
                Console.WriteLine("*******************************************************************************************");
                await DB.HaveAnyWordsBeenLearned();

                for (var timeoutCount = 50; (pauseUiUpdates && (timeoutCount < 50)); timeoutCount++)
                {
                    await Task.Delay(10);
                }

                MainThread.BeginInvokeOnMainThread(() =>
                {
                    // The pause is checked when the callback runs on the main thread, not when the
                    // data was fetched.
                    if (!pauseUiUpdates)
                    {
                        // Past Due needs more than one due prog, so with exactly one due the
                        // button stays hidden; hands-free is always off here, and kanji custom
                        // review needs at least two learned progs.
                        ShowReviewButtons((progsThatNeedReview.Count > 1),
                            false,
                            ((allLearnedProgs.Count > 1) && Global.IsKanji));
                    }
                });
                // Cleared once the UI callback is queued, not after it runs.
                checkingPastDue = false;
            }
        });
    }

    private void ShowReviewButtons(bool showHandsOnReview, bool showHandsFreeReview, bool showKanjiCustomReview)
    {
        // ShowChartButton also shows the first button with the chart title, but the next lines
        // hide it again, and the title reaches a slot only through the list below.
        showChartButton = ShowChartButton();
        showRegularReviewButton = false;
        showHandsFreeReviewButton = false;

        IsFirstCenterButtonVisible = false;
        IsSecondCenterButtonVisible = false;
        IsThirdCenterButtonVisible = false;
        BottomCenterButtonText = "Audio Only Mode";

        SecondButtonRowHeight = 0;
        ThirdButtonRowHeight = 0;
        ForthButtonRowHeight = 0;

        // Order in these lists decides the slots. Example: a non-kanji grammar build at level 1
        // with learned progs and 3 due gives Hiragana Chart and Review All in white, then Review
        // Past Due in orange, in slots one to three.
        var buttonTitles = new List<string>();
        var buttonColors = new List<Color>();

        if (showKanjiCustomReview)
        {
            buttonTitles.Add(KanjiCustomReviewTitle);
            buttonColors.Add(Colors.White);
        }

        if (showChartButton)
        {
            buttonTitles.Add(chartButtonTitle);
            buttonColors.Add(Colors.White);
        }
        if ((allLearnedProgs.Count > 0) && !Global.IsKanji)
        {
#nullable disable
            buttonTitles.Add(RegReviewAllButtonTitle);
            buttonColors.Add(Colors.White);
        }

        if (showHandsOnReview)
        {
            buttonTitles.Add(RegReviewButtonTitle);
            buttonColors.Add(Theme.FlatOrange);
        }

        if (showHandsFreeReview)
        {
            buttonTitles.Add(HandsFreeReviewButtonTitle);
            buttonColors.Add(Theme.FlatOrange);
        }


        // Each slot is filled in its own main-thread callback, and any title past the fourth has
        // no slot.
        if (buttonTitles.Count > 0)
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                FirstCenterButtonText = buttonTitles[0];
                FirstCenterButtonTextColor = buttonColors[0];
                IsFirstCenterButtonVisible = true;
            });
        }

        if (buttonTitles.Count > 1)
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                SecondCenterButtonText = buttonTitles[1];
                SecondCenterButtonTextColor = buttonColors[1];
                SecondButtonRowHeight = 35;
                IsSecondCenterButtonVisible = true;
            });
        }

        if (buttonTitles.Count > 2)
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                ThirdCenterButtonText = buttonTitles[2];
                ThirdCenterButtonTextColor = buttonColors[2];
                ThirdButtonRowHeight = 35;
                IsThirdCenterButtonVisible = true;
            });
        }

        if (buttonTitles.Count > 3)
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                ForthCenterButtonText = buttonTitles[3];
                ForthCenterButtonTextColor = buttonColors[3];
                ForthButtonRowHeight = 35;
                IsForthCenterButtonVisible = true;
            });
        }
    }

    private bool ShowChartButton()
    {
        // In kanji builds there is no chart, and chartButtonTitle keeps whatever value it already
        // had.
        if (!Global.IsKanji)
        {
            chartButtonTitle = string.Empty;
            if (Global.IsGram)
            {
                switch (levelNum)
                {
                    case 1:
                        chartButtonTitle = "Hiragana Chart";
                        break;
                    case 2:
                        chartButtonTitle = "Katakana Chart";
                        break;
                    case 3:
                        chartButtonTitle = "Numbers";
                        break;
                    case 4:
                        chartButtonTitle = "Verb Long Forms";
                        break;
                    case 5:
                        chartButtonTitle = "Past Tense Verbs";
                        break;
                    case 6:
                        chartButtonTitle = "Adjectives";
                        break;
                    case 7:
                        chartButtonTitle = "て-forms";
                        break;
                    case 8:
                        chartButtonTitle = "Short forms";
                        break;
                }
            }

            // Checked after the grammar switch, so when both flags are set the Korean title wins
            // for levels 1 to 3.
            if (Global.IsKorean)
            {
                switch (levelNum)
                {
                    case 1:
                        chartButtonTitle = "Basic Characters";
                        break;
                    case 2:
                        chartButtonTitle = "Double Characters";
                        break;
                    case 3:
                        chartButtonTitle = "Final Consonants";
                        break;
                }
            }

            // Levels with no case in either switch leave the title empty, so no chart button is
            // shown.
            if (!String.IsNullOrEmpty(chartButtonTitle))
            {
                IsFirstCenterButtonVisible = true;
                FirstCenterButtonText = chartButtonTitle;
                FirstCenterButtonTextColor = Colors.White;
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Always true.
    /// </summary>
    public bool IsGramListVisible => true;

    #region buttonStuff
    public bool IsBottomCenterButtonVisible
    {
        get => isBottomCenterButtonVisible;
        set => Set(ref isBottomCenterButtonVisible, value);
    }

    public bool IsFirstCenterButtonVisible
    {
        get => isFirstCenterButtonVisible;
        set => Set(ref isFirstCenterButtonVisible, value);
    }

    public bool IsSecondCenterButtonVisible
    {
        get => isSecondCenterButtonVisible;
        set => Set(ref isSecondCenterButtonVisible, value);
    }

    public bool IsThirdCenterButtonVisible
    {
        get => isThirdCenterButtonVisible; 
        set => Set(ref isThirdCenterButtonVisible, value);
    }

    public bool IsForthCenterButtonVisible
    {
        get => isForthCenterButtonVisible; 
        set => Set(ref isForthCenterButtonVisible, value);
    }

    public string? FirstCenterButtonText
    {
        get => firstCenterButtonText; 
        set => Set(ref firstCenterButtonText, value);
    }

    public string? SecondCenterButtonText
    {
        get => secondCenterButtonText; 
        set => Set(ref secondCenterButtonText, value);
    }

    public string? ThirdCenterButtonText
    {
        get => thirdCenterButtonText; 
        set => Set(ref thirdCenterButtonText, value);
    }

    public string? ForthCenterButtonText
    {
        get => forthCenterButtonText; 
        set => Set(ref forthCenterButtonText, value);
    }

    public string? BottomCenterButtonText
    {
        get => bottomCenterButtonText; 
        set => Set(ref bottomCenterButtonText, value);
    }

    public Color FirstCenterButtonTextColor
    {
        get => firstCenterButtonTextColor; 
        set => Set(ref firstCenterButtonTextColor, value);
    }

    public Color SecondCenterButtonTextColor
    {
        get => secondCenterButtonTextColor; 
        set => Set(ref secondCenterButtonTextColor, value);
    }

    public Color ThirdCenterButtonTextColor
    {
        get => thirdCenterButtonTextColor; 
        set => Set(ref thirdCenterButtonTextColor, value);
    }

    public Color ForthCenterButtonTextColor
    {
        get => forthCenterButtonTextColor; 
        set => Set(ref forthCenterButtonTextColor, value);
    }

    /// <summary>
    /// Each read of these properties creates a new Command; the current text field is passed in, so
    /// what the button displays picks the action.
    /// </summary>
    public ICommand FirstCenterButtonHit => new Command(async () => await SeguePerReviewButtonTitle(firstCenterButtonText!));

    public ICommand SecondCenterButtonHit => new Command(async () => await SeguePerReviewButtonTitle(secondCenterButtonText!));

    public ICommand ThirdCenterButtonHit => new Command(async () => await SeguePerReviewButtonTitle(thirdCenterButtonText!));

    public ICommand ForthCenterButtonHit => new Command(async () => await SeguePerReviewButtonTitle(forthCenterButtonText!));

    public ICommand BottomCenterButtonHit => new Command(async () => await SeguePerReviewButtonTitle(bottomCenterButtonText!));

    /// <summary>
    /// The title is compared against the chart title first, then the constants. Chart pages open
    /// only in Korean builds without IsGram at levels 1 to 3, so chart titles set under IsGram
    /// alone open nothing.
    /// </summary>
    private async Task SeguePerReviewButtonTitle(string title)
    {
        if (title == chartButtonTitle)
        {
            if (!Global.IsGram && Global.IsKorean)
            {
                switch (levelNum)
                {
                    case 1:
                        await Navigation.PushAsync(new BasicHangulChartPage(chartButtonTitle), false);
                        break;
                    case 2:
                        await Navigation.PushAsync(new DoubleHangulChartPage(chartButtonTitle), false);
                        break;
                    case 3:
                        await Navigation.PushAsync(new FinalConsChartPage(chartButtonTitle), false);
                        break;
                }
            }
        }
        else if (title == KanjiCustomReviewTitle)
        {
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                // Paused before pushing so review-status callbacks do not rebuild the buttons
                // while the grid is shown.
                pauseUiUpdates = true;
                Global.ActivityLogger.LogPageSegue(loggerViewDescription, "Custom review button hit");
                // The tablet grid is created without the learned prog list, while the phone grid
                // receives allLearnedProgs.
                if (Global.IsTablet)
                {
                    await Navigation.PushAsync(
                        new AppSpecific.Kanji.KanjiTabletGridPage(Navigation, false, true), false);
                }
                else
                {
                    await Navigation.PushAsync(new AppSpecific.Kanji.KanjiGridPage(Navigation, false, true,
                        allLearnedProgs), false);
                }
            });
        }
        else if (title == RegReviewButtonTitle)
        {
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                pauseUiUpdates = true;
#nullable disable
                Global.ActivityLogger.LogPageSegue(loggerViewDescription, "Review past due button hit");
                // The false argument separates this past-due quiz from Review All, which passes
                // true with every learned prog.
                await Navigation.PushAsync(new QuizPage(progsThatNeedReview, false), false);
            });
        }
        else if (title == RegReviewAllButtonTitle)
        {
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                pauseUiUpdates = true;
                Global.ActivityLogger.LogPageSegue(loggerViewDescription, "Review all button hit");
                await Navigation.PushAsync(new QuizPage(allLearnedProgs, true), false);
            });
        }
        else if (title == HandsFreeReviewButtonTitle)
        {
            MainThread.BeginInvokeOnMainThread(async () =>
            {
            });
        }
        else if (title == BottomCenterButtonText)
        {
            await DB.GetProgsInLevel(levelPk);
            MainThread.BeginInvokeOnMainThread(async () =>
            {
            });
        }
    }

    #endregion


    #region HintsList
    /// <summary>
    /// Shown in Korean builds, or in grammar builds when debugging or after any purchase.
    /// </summary>
    public bool IsHintsListButtonVisible => Global.IsKorean || (Global.IsGram && (Global.IsDebug || Global.AnyPurchasesMade()));

    public ICommand HintsListButtonHit => new Command(async () =>
    {
        // The level record is loaded first, and only the page push is sent to the main thread.
        Model.SqlEntities.L level = await DB.GetLevelWithId(levelPk);
        MainThread.BeginInvokeOnMainThread(async () =>
        {
            await Navigation.PushAsync(new HintsListPage(level, levelPk), false);
        });
    });
    #endregion
}
