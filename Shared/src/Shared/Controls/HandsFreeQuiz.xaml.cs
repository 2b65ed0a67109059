/*
 * Runs a hands-free review session in an absolute layout. A Start/Pause button at the bottom
 * drives a loop that picks the next due item, places a question card just above the button, and
 * pushes older cards upward while fading them. Next calls AutoNext, which gets a ReviewData from
 * GetNextQ and adds a HandsFreeQuestion card. AudioFinishedPlaying records the result and calls
 * Next again, so the session advances each time it is invoked while playing is true. Positions
 * come from OnSizeAllocated, which must run before any card is placed. A card that moves off the
 * top has its chosen status written through ProgressModel before it is removed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using CommunityToolkit.Maui.Converters;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Graphics.Text;
using Shared.Model;
using Shared.Model.SqlEntities;
using Shared.Server;

namespace Shared.Controls
{
    public partial class HandsFreeQuiz : ContentView
    {

        /// <summary>
        /// The change callback copies the new list into the plain Progs property, and
        /// SetProgressUsingOriginalProgData later edits that property in place.
        /// </summary>
        public static readonly BindableProperty ProgsProperty =
             BindableProperty.Create("Progs",
                typeof(List<Prog>),
                typeof(HandsFreeQuiz),
                new List<Prog>(),
                propertyChanged: ProgsPropertyChanged);

        /// <summary>
        /// When this is false, Next stops calling AutoNext, so no further card is fetched or added.
        /// </summary>
        public static readonly BindableProperty AutoNextModeProperty =
            BindableProperty.Create("AutoNextMode",
                typeof(bool),
                typeof(HandsFreeQuiz),
                true,
                propertyChanged: AutoNextModePropertyChanged);

        public static readonly BindableProperty PercentCompleteProperty =
            BindableProperty.Create("PercentComplete",
               typeof(double),
               typeof(HandsFreeQuiz),
                0d,
               propertyChanged: PercentCompletePropertyChanged);

        public static readonly BindableProperty StatusStringProperty =
           BindableProperty.Create("StatusString",
              typeof(string),
              typeof(HandsFreeQuiz),
               "",
              propertyChanged: StatusStringPropertyChanged);

        /// <summary>
        /// This is the only bindable property here whose CLR wrapper reads and writes through
        /// GetValue and SetValue.
        /// </summary>
        public static readonly BindableProperty CompletionPercentUpdatedCommandProperty =
           BindableProperty.Create("CompletionPercentUpdatedCommand",
              typeof(ICommand),
              typeof(HandsFreeQuiz),
              mode: BindingMode.TwoWay);



        /// <summary>
        /// Each callback of this kind mirrors the bindable value into an auto-property of the same
        /// name. The class reads the auto-property, so setting that property directly in code
        /// bypasses the bindable store.
        /// </summary>
        private static void ProgsPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((HandsFreeQuiz)bindable).Progs = (List<Prog>)newValue;
        }

        private static void AutoNextModePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((HandsFreeQuiz)bindable).AutoNextMode = (bool)newValue;
        }

        public double PercentComplete { get; set; }

        private static void PercentCompletePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((HandsFreeQuiz)bindable).PercentComplete = (double)newValue;
        }

        private static void StatusStringPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((HandsFreeQuiz)bindable).StatusString = (string)newValue;
        }

        public ICommand CompletionPercentUpdatedCommand
        {
            get { return (ICommand)GetValue(CompletionPercentUpdatedCommandProperty); }
            set { SetValue(CompletionPercentUpdatedCommandProperty, value); }
        }

        public List<Prog> Progs { get; set; } = new List<Prog>();

        public bool AutoNextMode { get; set; } = true;
        public string StatusString { get; set; } = "NA";

        /// <summary>
        /// Used by GetNextQ to pick among the first few past-due items.
        /// </summary>
        Random random = new Random();

        double width = default(double);
        double height = default(double);

        /// <summary>
        /// Toggled by StartNexter and PauseNexter. AutoNext fetches a new card only while this is
        /// true.
        /// </summary>
        bool playing = false;
        MyButton startStopButton;

        /// <summary>
        /// These are layout constants in device units. Each card slot takes questionButtonHeight
        /// plus paddingBetweenQuestions, which is 165.
        /// </summary>
        double startStopButtonHeight = 62;
        double startButtonLocation;
        double questionXLocation;
        double currentButtonLocation;
        double questionButtonHeight = 150;
        double paddingBetweenQuestions = 15;

        /// <summary>
        /// Set by OnSizeAllocated and used to divide the fade, so each upward move lowers a card's
        /// opacity by 1/maxQuestionsToShow.
        /// </summary>
        int maxQuestionsToShow;

        double lastButtonLocation;
        double twoAgoButtonLocation;
        double threeAgoButtonLocation;

        /// <summary>
        /// StartNexter checks this card to resume a paused question instead of fetching a new one.
        /// </summary>
        HandsFreeQuestionViewModel lastHandsFreeQuestionVM;

        /// <summary>
        /// AutoNext rotates these on every fetch, moving last to twoAgo and twoAgo to threeAgo.
        /// </summary>
        ReviewData lastReviewData;
        ReviewData twoAgoReviewData;
        ReviewData threeAgoReviewData;


        /// <summary>
        /// Loaded lazily on the first AutoNext call. GetNextQ reloads allProgs on every call.
        /// </summary>
        List<Prog> allProgs = null;
        List<W> allWords = null;

        /// <summary>
        /// Remembered so that GetNextQ can avoid serving the same item twice in a row.
        /// </summary>
        Prog thisProg = null;
        W thisW = null;
        bool eToK = true;

        List<ShownQuestionData> shownQuestions = new List<ShownQuestionData>();

        public HandsFreeQuiz()
        {
            InitializeComponent();
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            // Zero or negative sizes are ignored, so the stored size and positions keep the values
            // from the last real allocation.
            if (width <= 0 || height <= 0)
            {
                return;
            }

            this.width = width;
            this.height = height;

            // Example: for a height of 800, the start button sits at y 738. The current card goes
            // at 738 - 165 = 573, with the earlier slots at 408, 243 and 78.
            startButtonLocation = this.height - startStopButtonHeight;
            currentButtonLocation = startButtonLocation - paddingBetweenQuestions - questionButtonHeight;
            lastButtonLocation = currentButtonLocation - paddingBetweenQuestions - questionButtonHeight;
            twoAgoButtonLocation = lastButtonLocation - paddingBetweenQuestions - questionButtonHeight;
            threeAgoButtonLocation = twoAgoButtonLocation - paddingBetweenQuestions - questionButtonHeight;
            // For a height of 800 this gives floor(738 / 165) = floor(4.47) = 4 slots above the
            // button.
            maxQuestionsToShow = (int)Math.Floor(startButtonLocation / (questionButtonHeight + paddingBetweenQuestions));
            // Runs on every resize. AddStartStopButton creates the button only once and afterwards
            // just repositions it.
            Initialize();
        }

        void Initialize()
        {
            AddStartStopButton();
        }

        void AddStartStopButton()
        {
            // On a phone 700 wide, the button is 700 × 0.857… = 600 wide and is centred at x = 50.
            double w = Global.IsTablet ? (this.width * .6666666666666666) : (this.width * .8571428571428571);
            double x = (this.width - w) / 2;
            // If the button already exists, a resize only moves it, so its handler and its current
            // text survive.
            if (startStopButton != null)
            {
                AbsoluteLayout.SetLayoutBounds(startStopButton, new Rect(x, startButtonLocation, w, startStopButtonHeight));
                return;
            }
            startStopButton = new MyButton();
            startStopButton.BackgroundColor = Theme.ButtonBackgroundColor;
            startStopButton.Text = "Start";
            startStopButton.FontFamily = Global.EnglishFont;
            startStopButton.CornerRadius = 12;
            startStopButton.TextColor = Colors.White;
            // A single button toggles between starting or resuming and pausing, depending on
            // playing.
            startStopButton.DoneCommand = new Command(() =>
            {
                if (!playing)
                {
                    StartNexter();
                }
                else
                {
                    PauseNexter();
                }
            });

            AbsoluteLayout.SetLayoutBounds(startStopButton, new Rect(x, startButtonLocation, w, startStopButtonHeight));
            Layout.Children.Add(startStopButton);
        }

        void StartNexter()
        {
            // Repeated taps or calls while already playing do nothing.
            if (playing)
            {
                return;
            }

            playing = true;
            // If the last card was paused before its answer appeared, resuming finishes that card.
            // Its answer and audio play, and the next card comes later through
            // AudioFinishedPlaying.
            if (lastHandsFreeQuestionVM != null && lastHandsFreeQuestionVM.Paused && !lastHandsFreeQuestionVM.AnswerShown)
            {
                lastHandsFreeQuestionVM.ShowAnswerAndPlayAudio();
            }
            else
            {
                // Otherwise the first card is fetched, posted to the main thread.
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    Next();
                });
            }
            startStopButton.Text = "Pause";
        }

        void Next()
        {
            // ShowProg runs before any new card is fetched.
            ShowProg();

            if (AutoNextMode)
            {
                AutoNext();
            }
        }

        /// <summary>
        /// Counts AudioFinishedPlaying calls and is reset after every fifth one.
        /// </summary>
        int serverSyncCount = 0;
        async void AutoNext()
        {
            // Both lists are loaded synchronously on the first call only. The word list is passed
            // on to ReviewData and DB.GetWord.
            if (allProgs == null)
            {
                allProgs = DB.GetProgs().GetAwaiter().GetResult();
            }

            if (allWords == null)
            {
                allWords = DB.GetAllWordsOnce().ConfigureAwait(false).GetAwaiter().GetResult();
            }

            ReviewData nextReviewData;

            // When paused, nothing is fetched, so the loop stops at the next call to Next.
            if (playing)
            {
                nextReviewData = await GetNextQ().ConfigureAwait(false);

                threeAgoReviewData = twoAgoReviewData;
                twoAgoReviewData = lastReviewData;
                lastReviewData = nextReviewData;

                // A null result means either that nothing is due or untested, or that no word was
                // found. Progress is synced and the button is turned into a disabled "Done!"
                // label.
                if (nextReviewData == null)
                {
                    ServerProgressHelper.SyncFireAndForget();
                    //Finished
                    MainThread.BeginInvokeOnMainThread(async () =>
                     {
                         startStopButton.Text = "Done!";
                         startStopButton.TextColor = Theme.AffirmativeButtonColor;
                         startStopButton.BackgroundColor = Colors.Transparent;
                         startStopButton.IsEnabled = false;
                     });
                }
                else
                {
                    DateTime minDateTime = new DateTime(2008, 1, 1);
                    // Both steps post to the main thread in this order, so the existing cards are
                    // shifted up before the new card takes the bottom slot at
                    // currentButtonLocation.
                    MoveOldQuestionsUpOrRemove();

                    MainThread.BeginInvokeOnMainThread(async () =>
                    {
                        AddQuestionButton(nextReviewData);
                    });

                    // A background task reloads the progress list and keeps only rows whose
                    // CLOUDUNID ends in "_W" or "_S".
                    Task.Run(async () =>
                    {
                        allProgs = DB.GetProgs().GetAwaiter().GetResult();
                        allProgs = allProgs.Where(o =>
                        {
                            return o.CLOUDUNID.EndsWith("_W") || o.CLOUDUNID.EndsWith("_S");
                        }).ToList();
                    });

                    DB.GetPastDueProgs(DateTime.Now, minDateTime).GetAwaiter().GetResult().Where(o =>
                    {
                        if (o.CLOUDUNID.EndsWith("_S") || o.CLOUDUNID.EndsWith("_W"))
                        {
                            if (o.ETOK_NEXTR > minDateTime)
                            {
                                return o.ETOK_NEXTR < DateTime.Now;
                            }
                        }

                        return false;
                    }).ToList();

                    DB.GetPastDueProgs(DateTime.Now, minDateTime).GetAwaiter().GetResult().Where(o =>
                    {
                        if (o.CLOUDUNID.EndsWith("_S") || o.CLOUDUNID.EndsWith("_W"))
                        {
                            if (o.KTOE_NEXTR > minDateTime)
                            {
                                return o.KTOE_NEXTR < DateTime.Now;
                            }
                        }

                        return false;
                    }).ToList();
                }
            }
        }

        /// <summary>
        /// Chooses the next item and builds its ReviewData, recording it in thisProg, thisW and
        /// eToK. Past-due items come first. Otherwise it takes the lowest-id item that has never
        /// been tested.
        /// </summary>
        async Task<ReviewData> GetNextQ()
        {
            List<Prog> pastDueProgs;

            // The list is reloaded on every call, so grades written since the last card are seen.
            allProgs = await DB.GetProgs().ConfigureAwait(false);
            DateTime minTime = new DateTime(2008, 1, 1);
            pastDueProgs = await DB.GetPastDueProgs(DateTime.Now, minTime).ConfigureAwait(false);

            Console.WriteLine("========================================");
            Console.WriteLine($"= past due progs: {pastDueProgs.Count}");
            Console.WriteLine("========================================");

            // An item counts as never tested when either of its next-review dates is before
            // 2008-01-01.
            List<Prog> allNeverEverTestedProgs = allProgs.Where(o => o.ETOK_NEXTR < minTime || o.KTOE_NEXTR < minTime).ToList();
            Prog readyForReview = null;

            if (pastDueProgs != null && pastDueProgs.Count > 0)
            {
                // If the most overdue item is the one just shown, the second is taken instead, to
                // avoid an immediate repeat.
                if (pastDueProgs.Count > 1 && thisProg != null && pastDueProgs[0].CLOUDUNID == thisProg.CLOUDUNID)
                {
                    readyForReview = pastDueProgs[1];
                }
                else if (pastDueProgs.Count > 0)
                {
                    if (pastDueProgs.Count > 1)
                    {
                        // Example: with 6 past-due items, one of the first 4 is chosen at random.
                        // With 3, one of those 3 is chosen.
                        var first4Count = Math.Min(pastDueProgs.Count, 4);
                        List<Prog> nextItems = pastDueProgs.Take(first4Count).ToList();
                        readyForReview = nextItems[random.Next(nextItems.Count)];
                    }
                    else
                    {
                        readyForReview = pastDueProgs[0];
                    }
                }
                else if (pastDueProgs.Count == 0)
                {
                    string lastUnid = (thisProg == null) ? "" : thisProg.CLOUDUNID;
                    readyForReview = allProgs.OrderBy(o => o.id).Where(o => o.CLOUDUNID != lastUnid && o.CLOUDUNID.Contains("_") && o.ETOK_NEXTR < minTime && o.KTOE_NEXTR < minTime).FirstOrDefault();
                }
            }
            else
            {
                // With no past-due items, the never-tested item with the smallest id is taken, or
                // null if there is none.
                readyForReview = allNeverEverTestedProgs.OrderBy(o => o.id).FirstOrDefault();
            }

            if (readyForReview != null)
            {
                thisProg = readyForReview;

                // The item is looked up synchronously. A missing word ends the session, because
                // AutoNext treats null as finished.
                thisW = DB.GetWord(readyForReview, allProgs, allWords).GetAwaiter().GetResult();

                if (thisW == null)
                {
                    return null;
                }

                // The direction is set by whether ETOK_NEXTR is already past.
                eToK = thisProg.ETOK_NEXTR < DateTime.Now;
                return new ReviewData(thisProg, eToK, allProgs, allWords, false);
            }

            return null;
        }

        async void ShowProg()
        {
        }

        /// <summary>
        /// Pausing only stops the next fetch. The card on screen keeps its state, which StartNexter
        /// checks on resume.
        /// </summary>
        void PauseNexter()
        {
            if (playing == false)
            {
                return;
            }

            playing = false;
            startStopButton.Text = "Resume";
        }

        void AddQuestionButton(ReviewData reviewData)
        {
            // On a phone 700 wide, the card is 650 wide, leaving a 25-unit margin on each side.
            double w = Global.IsTablet ? (this.width * .9444444444444444) : (this.width * .9285714285714286);
            questionXLocation = (this.width - w) / 2;

            HandsFreeQuestion questionButton = new HandsFreeQuestion(reviewData, this);

            // The card starts invisible, then fades in over 150 ms after a 200 ms delay.
            questionButton.Opacity = 0;
            // Kept so that a later StartNexter can resume this card.
            lastHandsFreeQuestionVM = questionButton.ViewModel;

            AbsoluteLayout.SetLayoutBounds(questionButton, new Rect(questionXLocation, currentButtonLocation, w, questionButtonHeight));
#pragma warning disable CS0436 // Type conflicts with imported type
            Layout.Children.Add(questionButton);
#pragma warning restore CS0436 // Type conflicts with imported type
            // Recorded at the current slot, so MoveOldQuestionsUpOrRemove can later shift or
            // remove it.
            shownQuestions.Add(new ShownQuestionData(questionButton, reviewData, currentButtonLocation, 1));

            Task.Run(async () =>
            {
                await Task.Delay(200).ConfigureAwait(false);
                await questionButton.FadeTo(1, 150).ConfigureAwait(false);
            });
        }

        /// <summary>
        /// On the main thread, moves every shown card up by one slot of 165 and fades it. A card
        /// whose top would reach 0 or less is removed, after its status has been written. The list
        /// is then replaced by the cards that remain.
        /// </summary>
        void MoveOldQuestionsUpOrRemove()
        {
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                List<ShownQuestionData> newShownQuestionsList = new List<ShownQuestionData>();
                shownQuestions.ForEach(o =>
                {
                    bool removed = false;
                    double newY = (-1) * (questionButtonHeight + paddingBetweenQuestions);
                    o.TranslatedYLocation = o.TranslatedYLocation + newY;

                    // Example: a card added at 573 is at 573 - 495 = 78 after three moves and is
                    // kept. On the fourth move it reaches -87 and is removed.
                    if ((o.OriginalYLocation + o.TranslatedYLocation) > 0)
                    {
                        newShownQuestionsList.Add(o);
                    }
                    else
                    {
                        removed = true;
                        // The card's final status must be saved before the card leaves the layout,
                        // because nothing tracks it afterwards.
                        SetProgForQuestionBeforeRemoving(o.ReviewData);
                        Layout.Children.Remove(o.Question);
                    }

                    if (!removed)
                    {
                        MainThread.BeginInvokeOnMainThread(async () =>
                        {
                            await o.Question.TranslateTo(0, o.TranslatedYLocation, 250).ConfigureAwait(false);
                        });

                        MainThread.BeginInvokeOnMainThread(async () =>
                        {
                            // With 4 slots, each move lowers opacity by 0.25.
                            double opacityDrop = 1.0 / maxQuestionsToShow;
                            o.Opacity = o.Opacity - opacityDrop;
                            await o.Question.FadeTo(o.Opacity, 150).ConfigureAwait(false);
                        });
                    }
                });

                // The list is replaced only after the loop, so the ForEach never iterates a list
                // that is being modified.
                shownQuestions = newShownQuestionsList;
            });
        }

        /// <summary>
        /// Maps a card's final status to a ProgressModel call with the value shown. GotWrong marks
        /// a failure, and the other three statuses use the "at least" variant. Any other status
        /// leaves progress unchanged.
        /// </summary>
        void SetProgForQuestionBeforeRemoving(ReviewData reviewData)
        {
            switch (reviewData.HandsFreeQuestionStatus)
            {
                case HandsFreeQuestionStatus.GotWrong:
                    ProgressModel.SetProgressForW(reviewData.W, false, reviewData.EToK, 180).GetAwaiter().GetResult();
                    return;
                case HandsFreeQuestionStatus.ThirtyMin:
                    ProgressModel.SetProgressForWForAtLeast(reviewData.W, reviewData.EToK, 30).GetAwaiter().GetResult();
                    return;
                case HandsFreeQuestionStatus.TwelveHour:
                    ProgressModel.SetProgressForWForAtLeast(reviewData.W, reviewData.EToK, 720).GetAwaiter().GetResult();
                    return;
                case HandsFreeQuestionStatus.Infinity:
                    ProgressModel.SetProgressForWForAtLeast(reviewData.W, reviewData.EToK, 1500000).GetAwaiter().GetResult();
                    return;
            }
        }

        public void AudioFinishedPlaying(ReviewData reviewData)
        {
            // The item is graded as correct when its audio finishes.
            SetProgressUsingOriginalProgData(reviewData, false);

            serverSyncCount++;
            Console.WriteLine($"count before sync: {serverSyncCount}");

            // Example: calls 1 to 4 only increment the counter. Call 5 syncs and resets it to 0.
            if (serverSyncCount == 5)
            {
                ServerProgressHelper.SyncFireAndForget();
                serverSyncCount = 0;
            }

            // Posting Next here is what continues the session after each card's audio ends.
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                Next();
            });
        }

        /// <summary>
        /// Grades the item again with the given outcome. The grade starts from the backup, so it
        /// replaces any earlier grade instead of adding to it.
        /// </summary>
        public void Question_GotWrongButtonHit(ReviewData reviewData, bool gotWrong)
        {
            SetProgressUsingOriginalProgData(reviewData, gotWrong);
        }

        public void Question_Missed(ReviewData reviewData, bool missed)
        {
            // Only restores the saved backup, undoing any grade applied to this card.
            ProgressModel.ResetProgressToBackup(reviewData.prog.id, reviewData.backupProg).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Restores the item's progress from the backup taken when the card was built, regrades it,
        /// then refreshes the matching entry in Progs. The console lines only log ETOK values and
        /// do not affect the result.
        /// </summary>
        void SetProgressUsingOriginalProgData(ReviewData reviewData, bool gotWrong)
        {
            if (reviewData.EToK)
            {
                if (reviewData.W != null)
                {
                    Prog before = DB.GetProg(reviewData.W.PROG).GetAwaiter().GetResult();
                    Console.WriteLine($"Before reset: {reviewData.W.J} - {before.ETOK_PASS} - {before.ETOK_NEXTR}");
                }
            }

            // Because every grade starts from the backup, an audio-finished grade followed by a
            // "got wrong" tap leaves only the second grade in effect.
            ProgressModel.ResetProgressToBackup(reviewData.prog.id, reviewData.backupProg).GetAwaiter().GetResult();

            if (reviewData.EToK)
            {
                if (reviewData.W != null)
                {
                    Prog before = DB.GetProg(reviewData.W.PROG).GetAwaiter().GetResult();
                    Console.WriteLine($"After reset: {reviewData.W.J} - {before.ETOK_PASS} - {before.ETOK_NEXTR}");
                }
            }

            // Only voc and conj items are regraded. Other types stay at their backup values.
            switch (reviewData.ProgType)
            {
                case ProgType.voc:
                case ProgType.conj:
                    if (reviewData.EToK)
                    {
                        Prog beforeP = DB.GetProg(reviewData.W.PROG).GetAwaiter().GetResult();
                        Console.WriteLine($"{reviewData.W.J}: before: {beforeP.ETOK_NEXTR}");
                    }
                    else
                    {
                        Console.WriteLine($"{reviewData.W.J}: not e to k");
                    }

                    // A success is recorded unless gotWrong is true, with the value 30 passed
                    // through.
                    ProgressModel.SetProgressForW(reviewData.W, !gotWrong, reviewData.EToK, 30).GetAwaiter().GetResult();

                    if (reviewData.EToK)
                    {
                        Prog beforeP = DB.GetProg(reviewData.W.PROG).GetAwaiter().GetResult();
                        Console.WriteLine($"{reviewData.W.J}:  next: {beforeP.ETOK_NEXTR}");
                    }

                    break;
            }

            //Fix source
            int progIndex = Progs.IndexOf(reviewData.prog);
            // Replaces the stale object at the same index with a fresh copy loaded from the
            // database, so the order of the Progs list is kept.
            if (progIndex > -1)
            {
                Progs.RemoveAt(progIndex);
                Prog newProg = DB.GetProg(reviewData.prog.id).GetAwaiter().GetResult();
                Progs.Insert(progIndex, newProg);
            }
        }
    }
}
