/*
 * Runs a review quiz over a given list of progress records (Prog), asking either every record in
 * both directions (review-all mode) or only the records whose review dates have passed. Next is
 * the driver: it counts calls to trigger periodic progress syncs and ads, then picks a Prog on a
 * background task. ShowQuizForProg looks the Prog up as kana or word and sets the quiz mode, and
 * QuestionAnswered records the result through ProgressModel before calling Next again. The
 * recent-question stack, the review-all list and the counters are shared between these background
 * tasks, while view changes are posted to the main thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using Shared.Helpers;
using Shared.Model.SqlEntities;
using Shared.Pages;
using Shared.Pages.Quizzes;
using Shared.Server;
using System.Data;

namespace Shared.Model
{
    public class ReviewQuizModel : QuizModel
    {
        /// <summary>
        /// Number of Next calls between fire-and-forget progress syncs: 3 in debug builds, 15
        /// otherwise.
        /// </summary>
        int FrequencyOfSendingProg = Global.IsDebug ? 3 : 15;
        /// <summary>
        /// How many of the most recently asked Progs AddToStack keeps, so NextPastDue can avoid
        /// asking them again right away.
        /// </summary>
        int RECENTLY_ASKED_PROG_STACK_SIZE = 3;
        /// <summary>
        /// Number of questions between ad checks in Next: 3 in debug builds, 8 otherwise.
        /// </summary>
        int FrequencyOfShowingAd = Global.IsDebug ? 3 : 8;

        /// <summary>
        /// Next checks this counter before incrementing it, so with a frequency of 15 the first
        /// sync happens on the 16th call and then on every 15th call after that.
        /// </summary>
        int CountSinceLastSync = 0;
        public override event EventHandler<System.EventArgs> ViewLoaded;
        public override event EventHandler<System.EventArgs> QuizWillClose;
        public override event EventHandler<System.EventArgs> QuizDone;
        public override event EventHandler<System.EventArgs> InstructionUpdated;
        public override event EventHandler<System.EventArgs> HintChanged;
        public override event EventHandler<System.EventArgs> HintDidClose;


        public override string CurrentLessonSummary()
        {
            return currentLessonSummary;
        }

        public override void SetInstructionText(string instruction)
        {
            quizPageViewModel.InstructionText = instruction;
        }


        public override void HintClosed()
        {

        }

        /// <summary>
        /// Next does its selection on a background task, so the returned task is already complete
        /// before a question is chosen.
        /// </summary>
        public override Task Initialize()
        {
            Next();
            return Task.CompletedTask;
        }

        public override void SegueToReadingsPage(string kj)
        {
        }

        /// <summary>
        /// Runs on the thread pool. The quiz mode decides whether a kana or a word is updated and
        /// in which direction: true means English to target, false means the reverse. Word updates
        /// also pass 180. An unrecognised mode is reported to the server, and the quiz still moves
        /// on. Next is called only after the progress write has been awaited.
        /// </summary>
        public override void QuestionAnswered(bool correctly)
        {
            Task.Run(async () =>
            {
                if(currentQuizMode == QuizMode.KanaShow
                   || currentQuizMode == QuizMode.KanaDraw100
                   || currentQuizMode == QuizMode.KanaDraw70
                   || currentQuizMode == QuizMode.KanaDraw20
                   || currentQuizMode == QuizMode.KanaDraw0
                   || currentQuizMode == QuizMode.KanaEToK
                   || currentQuizMode == QuizMode.KanaKeyboard
                  )
                {
                    var cor = correctly ? "correct" : "incorrect"; 
                    Console.WriteLine($"setting prog for {currentK.J}: {cor} - EToK");
                    await ProgressModel.SetProgressForK(currentK, correctly, true);
                }
                else if(currentQuizMode == QuizMode.KanaKToE
                        || currentQuizMode == QuizMode.SelfGradeKanaKToE)
                {
                    var cor = correctly ? "correct" : "incorrect";
                    Console.WriteLine($"setting prog for {currentK.J}: {cor} - KToE");
                    await ProgressModel.SetProgressForK(currentK, correctly, false);
                }
                else if(currentQuizMode == QuizMode.EToKToKj
                        || currentQuizMode == QuizMode.EToKToDraw)
                {
                    var cor = correctly ? "correct" : "incorrect";
                    Console.WriteLine($"setting prog for {currentW.J}: {cor} - EToK");
                    await ProgressModel.SetProgressForW(currentW, correctly, true, 180);
                }
                else if(currentQuizMode == QuizMode.KjToKToE
                        || currentQuizMode == QuizMode.KjAndKToE)
                {
                    var cor = correctly ? "correct" : "incorrect";
                    Console.WriteLine($"setting prog for {currentW.J}: {cor} - KToE");
                    await ProgressModel.SetProgressForW(currentW, correctly, false, 180);
                }
                else
                {
                    Task.Run(async () => {
                        ServerHelper.SendCommentFireAndForget("Exception 1",$"Quizmode progress increment not set yet!!: quizmode index: {currentQuizMode}");
                    });
                }

                // In review-all mode the entry is removed whether the answer was right or wrong,
                // so each Prog and direction is asked exactly once.
                if(reviewAllMode)
                {
                    reviewAllReviewDatas.Remove(currentReviewAllData);
                }

                Next();

            });
        }

        public override void RunCodeBeforeQuizIsClosedViaBackButton()
        {
            // Starts a sync before raising QuizWillClose, so answers given since the last periodic
            // sync are sent.
            ServerProgressHelper.SyncFireAndForget();
            QuizWillClose?.Invoke(this, new System.EventArgs());
        }

        /// <summary>
        /// Highest percentage shown so far; SetProgress uses it so the bar never moves backwards.
        /// </summary>
        double lastShownProgress = 0;

        public override void SetProgress()
        {
            // Example: 10 items needed review at the start and 4 remain, so (10-4)/10*100 = 60. If
            // the remaining count later rises to 5, giving 50, Math.Max keeps 60. With an original
            // count of 0, the double division gives NaN rather than throwing.
            double percentage = Math.Max((origNeedsReviewCount - currentNeedsReviewCount)*1.0/origNeedsReviewCount * 100.0,lastShownProgress);
            lastShownProgress = percentage;
            quizPageViewModel.CompletionPercentage = percentage;
        }

        Shared.Pages.Quizzes.QuizPageViewModel quizPageViewModel;
        /// <summary>
        /// Only Progs in this list are asked, even though the database may hold other overdue ones.
        /// </summary>
        List<Prog> originalProgList;
        /// <summary>
        /// Denominator for SetProgress: the count of overdue directions at the start, or the number
        /// of review-all entries.
        /// </summary>
        int origNeedsReviewCount;
        int currentNeedsReviewCount;
        /// <summary>
        /// Review-all queue with one entry per Prog per direction. Entries are removed as they are
        /// answered or when their Prog is deleted.
        /// </summary>
        List<ReviewAllReviewData> reviewAllReviewDatas = new List<ReviewAllReviewData>();
        ReviewAllReviewData currentReviewAllData;
        bool reviewAllMode;

        /// <summary>
        /// In review-all mode the starting total is twice the number of Progs. Otherwise it is the
        /// number of overdue directions. The constructor then asks the first question.
        /// </summary>
        public ReviewQuizModel(Shared.Pages.Quizzes.QuizPageViewModel quizPageViewModel, List<Prog> originalProgList, bool reviewAllMode)
        {
            this.quizPageViewModel = quizPageViewModel;
            this.originalProgList = originalProgList;
            this.reviewAllMode = reviewAllMode;
            if (reviewAllMode)
			{
                InitReviewAllMode();
			}
			else
			{
                origNeedsReviewCount = GetNeedsReviewCount(originalProgList);
			}
			Next();
        }

        /// <summary>
        /// Counts each overdue direction separately. Example: for three Progs where one is overdue
        /// in both directions, one only in KToE and one in neither, the result is 2 + 1 + 0 = 3.
        /// </summary>
        private int GetNeedsReviewCount(List<Prog> inProgs)
        {
            int returnCount = 0;
            inProgs.ForEach(o =>
            {
                if (o.ETOK_NEXTR < DateTime.Now)
                {
                    returnCount++;
                }
                if (o.KTOE_NEXTR < DateTime.Now)
                {
                    returnCount++;
                }
            });

            return returnCount;
        }

        /// <summary>
        /// Most recent Prog is at index 0; AddToStack caps the length.
        /// </summary>
        List<Prog> recentlyAskedProgStack = new List<Prog>();

        Random random = new Random();

        string currentLessonSummary;

        int questionsSinceLastAdShown = 0;

        /// <summary>
        /// The order is sync counter, then ad counter, then selection of the next question. The ad
        /// counter only increments when no ad is due, so with a frequency of 8 an ad check happens
        /// on every 9th call. The premium upgrade page takes precedence over an AdMob ad, and both
        /// are pushed on the main thread.
        /// </summary>
        void Next()
        {
            if(CountSinceLastSync == FrequencyOfSendingProg)
            {
                ServerProgressHelper.SyncFireAndForget();
                CountSinceLastSync = 0;
            }
            CountSinceLastSync++;


            if(questionsSinceLastAdShown == FrequencyOfShowingAd)
            {
                //Show ad
                if (ShouldShowPremiumUpgradeView())
                {
                    MainThread.BeginInvokeOnMainThread(async () =>
                    {
                        ServerHelper.SendCommentFireAndForget("Premium Upgrade Ad Shown", "Premium Upgrade Ad Shown");
                        await quizPageViewModel.Navigation.PushAsync(new PurchWithAdsPage(), false).ConfigureAwait(false);
                        
                    });
                }
                else if (AdmobHelper.ShouldShowAd())
                {
                    MainThread.BeginInvokeOnMainThread(async () =>
                    {
                        await quizPageViewModel.ShowAd("review");
                    });
                }
                questionsSinceLastAdShown = 0;
            }
            else
            {
                questionsSinceLastAdShown++;
            }

            if(reviewAllMode)
			{
                NextReviewAll();
			}
			else
			{
                NextPastDue();
			}
        }



        bool PremiumUpgradeViewShown = false;

        /// <summary>
        /// Returns true only when this model has not flagged the upgrade view as shown and
        /// AdmobHelper also allows it.
        /// </summary>
        bool ShouldShowPremiumUpgradeView()
        {
            if (PremiumUpgradeViewShown)
            {
                return false;
            }
            if (AdmobHelper.ShouldShowPremiumUpgradeView() == false) { return false; }

            return true;
        }

        /// <summary>
        /// Queues each Prog twice, once for KToE (false) and once for EToK (true), and uses the
        /// queue size as the starting total.
        /// </summary>
        void InitReviewAllMode()
		{
            originalProgList.ForEach(o =>
			{
                reviewAllReviewDatas.Add(new ReviewAllReviewData(o, false));
                reviewAllReviewDatas.Add(new ReviewAllReviewData(o, true));
            });
            origNeedsReviewCount = reviewAllReviewDatas.Count;
		}

        /// <summary>
        /// Looks the Prog's id up as kana first, then as a word. If it is neither, the Prog is
        /// deleted from the database and dropped from the review-all queue, and Next picks another
        /// question, so an orphaned Prog is never shown.
        /// </summary>
        async Task ShowQuizForProg(Prog prog, bool eToK = false)
        {
            var kana = await DB.GetKana(prog.id);

            if (kana != null)
            {
                ShowKanaQuestion(kana, prog, eToK);
                return;
            }

            var word = await DB.GetWord(prog.id);

            if (word != null)
            {
                ShowWordQuestion(word, prog, eToK);
                return;
            }

            await DB.DeleteProg(prog.id);

            if (reviewAllMode)
            {
                reviewAllReviewDatas.RemoveAll(o => o.Prog.id == prog.id);
            }

            Next();
        }

        /// <summary>
        /// Ends the quiz with QuizDone when the queue is empty. Otherwise the remaining queue size
        /// becomes the current count for progress, and a uniformly random entry is shown in its
        /// stored direction.
        /// </summary>
        void NextReviewAll()
		{
            Task.Run(async () =>
            {
                if(reviewAllReviewDatas.Any() == false)
				{
                    QuizDone?.Invoke(this, new EventArgs());
                    return;
				}
                ConsoleWriteReviewAll();
                currentNeedsReviewCount = reviewAllReviewDatas.Count();

                var reviewData = reviewAllReviewDatas[random.Next(reviewAllReviewDatas.Count())];
                currentReviewAllData = reviewData;
                currentProg = reviewData.Prog;
                AddToStack(currentProg);
                await ShowQuizForProg(currentProg, currentReviewAllData.EToK);
            });
        }

        /// <summary>
        /// Keeps only past-due Progs whose id appears in originalProgList.
        /// </summary>
        private List<Prog> LimitPastDuesToOriginalList(List<Prog> pastDueProgs)
        {
            return pastDueProgs.Where(o => originalProgList.Any(oo => oo.id == o.id)).ToList();
        }

        /// <summary>
        /// Fetches Progs due between five years ago and now, keeps those from the original list and
        /// sorts them by id so the pick below favours lower ids. Example: due ids 4, 7, 9 and 12
        /// with recent stack 9, 4, 7 give not-asked [12], so 12 is chosen. If all of them were
        /// recent, the full list is used again.
        /// </summary>
        void NextPastDue()
        {
            Task.Run(async () =>
            {
                var pastDueProgs = await DB.GetPastDueProgs(DateTime.Now, DateTime.Now.AddYears(-5)); //No studies will be older than 5 years.

                pastDueProgs = LimitPastDuesToOriginalList(pastDueProgs);

                pastDueProgs = pastDueProgs.OrderBy(o => o.id).ToList();

                ConsoleWritePastDueProgs(pastDueProgs);

                if (pastDueProgs.Any() == false)
                {
                    // Nothing to study, the quiz is now over
                    QuizDone?.Invoke(this, new EventArgs());
                    return;
                }

                // Progress reflects overdue directions still outstanding, so a Prog answered in
                // only one direction still counts once.
                currentNeedsReviewCount = GetNeedsReviewCount(pastDueProgs);

                // Limiting the stack to the number of due Progs means that with only two due, just
                // the two most recent are excluded, leaving a chance that one is not excluded.
                List<Prog> useRecentlyAskedStack = recentlyAskedProgStack.Take(pastDueProgs.Count).ToList();

                var notAskedProgs = pastDueProgs.Where(o => useRecentlyAskedStack.Any(y => y.id == o.id) == false).ToList();

                List<Prog> finalList = notAskedProgs.Any() ? notAskedProgs : pastDueProgs; //If they have already been asked, then go back into the full list.

                int limit = finalList.Count > 3 ? 3 : finalList.Count; //Get a random prog from the first 3 of the list, or from the whole list if it has fewer than 3.

                var randomIndex = random.Next(limit);

                var thisProg = finalList[randomIndex];

                // The replacement is drawn from originalProgList rather than from the due list, so
                // it is any other Prog in the session.
                if(recentlyAskedProgStack.Any() && thisProg == recentlyAskedProgStack[0])
                {
                    //If we pick the same prog as last time, choose a different prog than that one if possible
                    //the reason is to prevent schweinen rounds, where the same prog is asked 25 times in a row.

                    List<Prog> lastProgProgList = originalProgList.Where(o => o.id != recentlyAskedProgStack[0].id).ToList();

                    if(lastProgProgList.Any())
                    {
                        thisProg = lastProgProgList[random.Next(lastProgProgList.Count())];
                    }
                }

                // Set before the question is shown, because QuestionAnswered and the view work
                // from currentProg and the current item.
                currentProg = thisProg;

                AddToStack(thisProg);

                await ShowQuizForProg(thisProg);
            });
        }

        /// <summary>
        /// Debug dump of the review-all queue: K marks EToK entries and E marks KToE entries, each
        /// followed by the Prog's CLOUDUNID.
        /// </summary>
        void ConsoleWriteReviewAll()
		{
            Console.WriteLine("===================================================================");
            Console.WriteLine("===================================================================");
            Console.WriteLine("===================================================================");
            Console.WriteLine("");

            reviewAllReviewDatas.ForEach(o=>
            {
                Console.WriteLine((o.EToK ?  "K" : "E")  + " "  +o.Prog.CLOUDUNID);
            });

            Console.WriteLine("");
            Console.WriteLine("===================================================================");
            Console.WriteLine("===================================================================");
            Console.WriteLine("===================================================================");
        }

        /// <summary>
        /// Debug dump listing, for each past-due Prog, which directions are overdue, with blanks
        /// for directions that are not.
        /// </summary>
        void ConsoleWritePastDueProgs(List<Prog> pastDueProgs)
        {
            Console.WriteLine("===================================================================");
            Console.WriteLine("===================================================================");
            Console.WriteLine("===================================================================");
            Console.WriteLine("");


            pastDueProgs.ForEach(o =>
            {
                string E = o.ETOK_NEXTR < DateTime.Now ? "EToK" : "____";
                string K = o.KTOE_NEXTR < DateTime.Now ? "KToE" : "____";

                Console.WriteLine($"{E} {K} {o.CLOUDUNID}");
            });


            Console.WriteLine("");
            Console.WriteLine("===================================================================");
            Console.WriteLine("===================================================================");
            Console.WriteLine("===================================================================");
        }

        /// <summary>
        /// Outside review-all mode the direction is recomputed: EToK is used only when that date
        /// has passed and is earlier than the KToE date. Example: EToK due yesterday and KToE due
        /// last week gives KjToKToE. Equal dates also give KjToKToE.
        /// </summary>
        void ShowWordQuestion(W thisWord, Prog prog, bool eToK = false)
        {
            QuizMode mode = QuizMode.EToKToKj;
            if(reviewAllMode==false)
			{
                eToK = prog.ETOK_NEXTR < DateTime.Now && prog.ETOK_NEXTR < prog.KTOE_NEXTR;
			}
            if(eToK)
            {
                mode = QuizMode.EToKToKj;
            }
            else
            {
                mode = QuizMode.KjToKToE;
            }

            SetDataForMode(thisWord, null, mode, 10, false, null);

            // QuestionAnswerView is assigned on the main thread because this method runs on a
            // background task.
            MainThread.BeginInvokeOnMainThread(() =>
            {
                quizPageViewModel.QuestionAnswerView = QuestionAnswerView;
            });
            currentLessonSummary = "Review";
        }

        /// <summary>
        /// Picks the answer format from the user's settings. In the EToK direction, setting 3 picks
        /// one of the three formats at random, and any unknown value falls back to KanaEToK. In the
        /// KToE direction, 1 selects self-grading and every other value uses KanaKToE. The chosen
        /// name is logged and added to the lesson summary.
        /// </summary>
        void ShowKanaQuestion(K thisKana, Prog prog, bool eToK = false)
        {
            QuizMode mode = QuizMode.KanaKToE;
            if (reviewAllMode == false)
            {
                eToK = prog.ETOK_NEXTR < DateTime.Now && prog.ETOK_NEXTR < prog.KTOE_NEXTR;
            }
            string tempMode = "";
            if (eToK)
            {
                int setting = DB.GetSettings().HANGULETOKANSWERFORMAT;

                switch (setting)
                {

                    case 0:
                        tempMode = "KanaDraw0";
                        mode = QuizMode.KanaDraw0;
                        break;
                    case 1:
                        tempMode = "KanaKeyboard";
                        mode = QuizMode.KanaKeyboard;
                        break;
                    case 2:
                        tempMode = "KanaEToK";
                        mode = QuizMode.KanaEToK;
                        break;
                    case 3:

                        var rand = random.Next(3);


                        if(rand == 0) 
                        {
                            tempMode = "KanaDraw0";
                            mode = QuizMode.KanaDraw0;
                        }
                        else if(rand  == 1)
                        {
                            tempMode = "KanaKeyboard";
                            mode = QuizMode.KanaKeyboard;
                        }
                        else
                        {
                            tempMode = "KanaEToK";
                            mode = QuizMode.KanaEToK;
                        }
                        break;
                    default:
                        tempMode = "KanaEToK";
                        mode = QuizMode.KanaEToK;
                        break;
                }


            }
            else
            {
                int setting = DB.GetSettings().HANGULKTOEANSWERFORMAT;
                switch (setting)
                {
                    case 0:
                        tempMode = "KanaKToE";
                        mode = QuizMode.KanaKToE;
                        break;
                    case 1:
                        tempMode = "SelfGradeKanaKToE";
                        mode = QuizMode.SelfGradeKanaKToE;
                        break;
                    default:
                        tempMode = "KanaKToE";
                        mode = QuizMode.KanaKToE;
                        break;
                }
            }

            Console.WriteLine("Setting mode: " + tempMode);

            SetDataForMode(thisKana, null, mode, 10, false, false);

            MainThread.BeginInvokeOnMainThread(() =>
            {
                quizPageViewModel.QuestionAnswerView = QuestionAnswerView;
            });
            currentLessonSummary = "Review " + tempMode;
        }

        /// <summary>
        /// The newest Prog is inserted at the front and the entry past the size limit is dropped.
        /// Duplicates are not filtered out, so the same Prog can fill several slots.
        /// </summary>
        void AddToStack(Prog prog)
        {
            recentlyAskedProgStack.Insert(0, prog);
            if (recentlyAskedProgStack.Count > RECENTLY_ASKED_PROG_STACK_SIZE)
            {
                recentlyAskedProgStack.RemoveAt(RECENTLY_ASKED_PROG_STACK_SIZE);
            }
        }
    }
}
