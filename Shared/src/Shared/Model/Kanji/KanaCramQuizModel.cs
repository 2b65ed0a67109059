/*
 * Runs a cram quiz over the kana of one group, keeping one progress counter per kana in cramProgs,
 * index-aligned with kanas. The constructor starts Initialize on a background task, which loads
 * and sorts the kana, zeroes the counters and shows the first question. Each QuestionAnswered call
 * credits the previous kana on a correct answer, asks getNextIndex for the next index, picks a
 * quiz mode from NexterHangulCram or NexterKanaCram and hands the new view to the page view model
 * on the main thread. getNextIndex alternates between a pair of kana until both reach a threshold,
 * then forms the next pair, and fires QuizDone once every counter is at its maximum.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Shared.Helpers;
using Shared.Model.SqlEntities;
using Shared.Pages;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Shared.Pages.AppSpecific.Kanji;
using Shared.Pages.Quizzes;
using Microsoft.Maui.Graphics;

namespace Shared.Model
{
    public class KanaCramQuizModel : QuizModel
    {
        public override event EventHandler<EventArgs> QuizWillClose;
        public override event EventHandler<EventArgs> QuizDone;
        public override event EventHandler<EventArgs> InstructionUpdated;
        public override event EventHandler<EventArgs> HintChanged;
        public override event EventHandler<EventArgs> ViewLoaded;
        public override event EventHandler<EventArgs> HintDidClose;

        private string GlobalLogDescription = "KanaCramQuizModel.cs";

        private Random random = new Random();
        private bool premiumUpgradeViewShown;
        private bool adShown;
        private int groupId;
        private string currentLessonSummary;

        /// <summary>
        /// Sorted by SORTORDER in Initialize; cramProgs holds one counter per kana at the same
        /// index, so the two lists must keep the same length and order.
        /// </summary>
        private List<K> kanas;
        private List<int> cramProgs;
        /// <summary>
        /// Indices of the pair currently being alternated; Initialize sets them to 0 and 1 and
        /// setNextTwoForCram moves them forward.
        /// </summary>
        private int currentTwoIndexOne;
        private int currentTwoIndexTwo;
        /// <summary>
        /// Index of the kana last shown: QuestionAnswered credits it, and getNextIndex uses it to
        /// alternate and to avoid an immediate repeat.
        /// </summary>
        private int lastIndex;
        /// <summary>
        /// Set when no counter is below the pair threshold; after that getNextIndex skips the pair
        /// logic and picks indices at random.
        /// </summary>
        private bool currentTwoDone;

        private QuizPageViewModel quizPageViewModel;

        /// <summary>
        /// Initialize is started without being awaited, so the constructor returns before kanas and
        /// cramProgs are filled; QuestionAnswered and SetProgress depend on Initialize having
        /// finished.
        /// </summary>
        public KanaCramQuizModel(QuizPageViewModel quizPageViewModel, int groupId)
        {
            this.quizPageViewModel = quizPageViewModel;
            this.groupId = groupId;

            Task.Run(async () =>
            {
                await Initialize();
            });
        }

        /// <summary>
        /// Pair threshold is KANAQUESTIONCOUNT + 1, e.g. a count of 4 gives 5; this is the same
        /// value NexterKanaCram.MaxProgForKana returns, so a kana that leaves the pair phase is
        /// also finished.
        /// </summary>
        private int GetProgressBeforeAddingTwoMore()
        {
            SETTINGS dBSettings = DB.GetSettings();
            return dBSettings.KANAQUESTIONCOUNT + 1;
        }

        public override async Task Initialize()
        {
            // Ordering by SORTORDER fixes the order in which setNextTwoForCram forms pairs.
            kanas = (await DB.GetKanas(groupId).ConfigureAwait(false));
            kanas = kanas.OrderBy(o => o.SORTORDER).ToList();

            // Fewer than two kana only sets completion to 100; the method still goes on and reads
            // kanas[0].
            if (kanas.Count < 2)
            {
                CompletionPercentage = 100;
            }

            cramProgs = new List<int>();
            kanas.ForEach(o => { cramProgs.Add(0); });

            currentTwoIndexOne = 0;
            currentTwoIndexTwo = 1;
            lastIndex = 0;

            K first = kanas[0];
            int firstProg = cramProgs[0];
            // Global.IsKorean selects the Hangul mode chooser, otherwise the kana chooser; both
            // receive the shared random source, the kana and its counter.
            QuizMode firstMode = (Global.IsKorean) ? NexterHangulCram.GetNext(random, first, firstProg) : NexterKanaCram.GetNext(random, first, firstProg);

            // The returned flag tells SetDataForMode that a hint is being shown for this first
            // question.
            bool showHint = ShowHintIfNeeded(first, 0);

            SetDataForMode(first, this, firstMode, firstProg, true, showHint);

            // Initialize runs on a background task, so the view is handed over on the main thread.
            MainThread.BeginInvokeOnMainThread(() =>
            {
                quizPageViewModel.QuestionAnswerView = QuestionAnswerView;
            });

            currentLessonSummary = $"Cram {kanas[0].J}|{kanas[0].E} {firstMode}";
        }

        public override void RunCodeBeforeQuizIsClosedViaBackButton()
        {
            QuizWillClose?.Invoke(this, new EventArgs());
        }
        /// <summary>
        /// Returns -1 when everything is learned, otherwise the index to ask next; any exception is
        /// swallowed and newIndex is returned as it stood, which is 0 if the failure came before
        /// the random phase.
        /// </summary>
        private int getNextIndex()
        {
			int newIndex = 0;

            try
            {
                // Finished means every counter has reached MaxProgForKana; the completion flag is
                // written to the database without waiting, and -1 tells QuestionAnswered to stop.
                if (DoneLearning())
                {
                    Task.Run(async () =>
                    {
                        await DB.SetFIRSTLESSONCOMPLETED();
                    });

                    QuizDone?.Invoke(this, new EventArgs());
                    return -1;
                }

                // Both prompts need exactly one unfinished kana, and the upgrade page takes
                // precedence over the ad; each flag is set when its main-thread callback runs, and
                // question selection carries on either way.
                if (ShouldShowPremiumUpgradeView())
                {
                    MainThread.BeginInvokeOnMainThread(async () =>
                    {
                        premiumUpgradeViewShown = true;
                        await quizPageViewModel.Navigation.PushAsync(new PurchWithAdsPage(null, null, -1, true), false).ConfigureAwait(false);
                    });
                }
                else if (ShouldShowAd())
                {
                    MainThread.BeginInvokeOnMainThread(async () =>
                    {
                        adShown = true;
                        await quizPageViewModel.ShowAd("kana cram");
                    });
                }

                int progressBeforeAddingTwoMore = GetProgressBeforeAddingTwoMore();

                // Example with threshold 5, pair (0,1): after kana 0 is shown (lastIndex 0) with
                // counters [1,0], the second test returns 1; with lastIndex 1 and counters [1,1],
                // the first test returns 0.
                if (!currentTwoDone)
                {


                    if (lastIndex == currentTwoIndexTwo && cramProgs[currentTwoIndexOne] < progressBeforeAddingTwoMore)
                    {
                        return currentTwoIndexOne;
                    }

                    if (lastIndex == currentTwoIndexOne && cramProgs[currentTwoIndexTwo] < progressBeforeAddingTwoMore)
                    {
                        return currentTwoIndexTwo;
                    }

                    // When one of the pair has reached the threshold, this still alternates, e.g.
                    // counters [5,3] with lastIndex 1 return 0, so the finished kana keeps
                    // appearing between its partner's questions.
                    if (cramProgs[currentTwoIndexOne] < progressBeforeAddingTwoMore || cramProgs[currentTwoIndexTwo] < progressBeforeAddingTwoMore)
                    {
                        return (lastIndex == currentTwoIndexOne) ? currentTwoIndexTwo : currentTwoIndexOne;
                    }

                    // With both of the pair at the threshold, any other kana still below it causes
                    // a new pair to be formed, starting with its first member.
                    bool cramProgsExist = cramProgs.Any(o => o < progressBeforeAddingTwoMore);

                    if (cramProgsExist)
                    {
                        bool setSuccessfully = setNextTwoForCram();

                        if (setSuccessfully)
                        {
                            return currentTwoIndexOne;
                        }
                    }
                    else
                    {
                        currentTwoDone = true;
                    }
                }

				// Draws random indices until one differs from lastIndex and is below its maximum,
				// stopping after 100 draws, in which case the last draw is returned as it is.
				int failsafe = 0;
                newIndex = lastIndex;
                while (newIndex == lastIndex || cramProgs[newIndex] >= NexterKanaCram.MaxProgForKana(kanas[newIndex]))
                {
					failsafe++;
                    newIndex = random.Next(cramProgs.Count());

					if (failsafe >= 100)
					{
						break;
					}
                }
            }
            catch (Exception)
            {
            }

            return newIndex;
        }

        /// <summary>
        /// Sums each counter capped at its maximum over the summed maxima and truncates, e.g. two
        /// kana with maximum 5 and counters [5,2] give 7/10, which is 70.
        /// </summary>
        public override void SetProgress()
        {
            int index = 0;
            int currentCount = 0;
            int totalCount = 0;

            kanas.ForEach(o =>
            {
                int progForKana = NexterKanaCram.MaxProgForKana(o);
                totalCount += progForKana;
                currentCount += Math.Min(progForKana, cramProgs[index]);
                index++;
            });

            quizPageViewModel.CompletionPercentage = (int)(((double)currentCount / (double)totalCount) * 100);
        }

        /// <summary>
        /// True only when the view has not been shown, AdmobHelper allows it and exactly one kana
        /// is still below its maximum.
        /// </summary>
        private bool ShouldShowPremiumUpgradeView()
        {
            if (premiumUpgradeViewShown)
            {
                return false;
            }

            if (!AdmobHelper.ShouldShowPremiumUpgradeView())
            {
                return false;
            }

            int progIndex = 0;
            int remainingKana = 0;
            cramProgs.ForEach(o =>
            {
                if (cramProgs[progIndex] < NexterKanaCram.MaxProgForKana(kanas[progIndex]))
                {
                    remainingKana++;
                }
                progIndex++;
            });

            return (remainingKana == 1);
        }

        /// <summary>
        /// Same single-remaining-kana rule as the upgrade view, but also blocked once the upgrade
        /// view or an ad has been shown.
        /// </summary>
        private bool ShouldShowAd()
        {
            if (premiumUpgradeViewShown)
            {
                return false;
            }
            
            if (adShown)
            {
                return false;
            }

            if (!AdmobHelper.ShouldShowAd())
            {
                return false;
            }

            int progIndex = 0;
            int remainingKana = 0;
            cramProgs.ForEach(o =>
            {
                if (cramProgs[progIndex] < NexterKanaCram.MaxProgForKana(kanas[progIndex]))
                {
                    remainingKana++;
                }
                progIndex++;
            });

            return (remainingKana == 1);
        }

        private bool DoneLearning()
        {
            int index = 0;
            bool allLearned = true;

            cramProgs.ForEach(o =>
            {
                if (cramProgs[index] < NexterKanaCram.MaxProgForKana(kanas[index]))
                {
                    allLearned = false;
                }
                index++;
            });

            return allLearned;
        }

        /// <summary>
        /// Scans in list order for the first two indices below the threshold, e.g. counters
        /// [5,5,0,0] with threshold 5 give pair (2,3); if only one is found, currentTwoIndexTwo
        /// keeps its previous value, and the result is true when at least one was found.
        /// </summary>
        private bool setNextTwoForCram()
        {
            int progressBeforeAddingTwoMore = GetProgressBeforeAddingTwoMore();

            int foundNewTwo = 0;
            for (int i = 0; i < cramProgs.Count; i++)
            {
                if (foundNewTwo == 0 && cramProgs[i] < progressBeforeAddingTwoMore)
                {
                    currentTwoIndexOne = i;
                    foundNewTwo++;
                }
                else if (foundNewTwo == 1 && cramProgs[i] < progressBeforeAddingTwoMore)
                {
                    currentTwoIndexTwo = i;
                    foundNewTwo++;
                }
            }

            return (foundNewTwo > 0);
        }

        public override void HintClosed()
        {
            
		}

        public override string CurrentLessonSummary()
        {
            return currentLessonSummary;
        }

        public override void SetInstructionText(string instruction)
		{
			quizPageViewModel.InstructionText = instruction;
		}

        /// <summary>
        /// The counter must be updated before getNextIndex reads the counters, and it is capped at
        /// the maximum; a wrong answer leaves it unchanged.
        /// </summary>
        public override void QuestionAnswered(bool correctly)
        {
            if (correctly && cramProgs[lastIndex] < NexterKanaCram.MaxProgForKana(kanas[lastIndex]))
            {
                cramProgs[lastIndex]++;
            }

            // -1 means QuizDone has already been raised, so no further question is built.
            int nextIndex = getNextIndex();
            if (nextIndex == -1)
            {
                return;
            }
            K next = kanas[nextIndex];
            QuizMode mode = (Global.IsKorean) ? NexterHangulCram.GetNext(random, next, cramProgs[nextIndex]) : NexterKanaCram.GetNext(random, next, cramProgs[nextIndex]);

            bool useDelay = false;
            bool showHint = ShowHintIfNeeded(next, cramProgs[nextIndex], useDelay);

            // The same counter is passed as progress, so the chooser and the view agree on the
            // kana's stage.
            SetDataForMode(next, this, mode, cramProgs[nextIndex], true, showHint);
            currentLessonSummary = $"Cram {next.J}|{next.E} {mode}";

            System.Console.WriteLine(currentLessonSummary);

            MainThread.BeginInvokeOnMainThread(() =>
            {
                quizPageViewModel.QuestionAnswerView = QuestionAnswerView;
            });

            // Updated last so getNextIndex, on the next call, sees the question just shown rather
            // than the new one.
            lastIndex = nextIndex;
        }

        public void ShowHint(int hintId, bool useDelay = false)
        {
            quizPageViewModel.ShowHint(hintId, useDelay);
        }

        /// <summary>
        /// A hint shows for a kana with a positive HINTID while its counter is 0, so it reappears
        /// after wrong answers until one correct answer lifts the counter.
        /// </summary>
        private bool ShowHintIfNeeded(K k, int prog, bool useDelay = false)
        {
            if (k.HINTID > 0 && prog == 0)
            {
                ShowHint(k.HINTID, useDelay);
				return true;
            }
			return false;
        }

        public override void SegueToReadingsPage(string kj)
        {
        }
    }
}
