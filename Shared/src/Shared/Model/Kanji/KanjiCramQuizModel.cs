/*
 * Runs a cram quiz over the words of one group, keeping one progress counter per word in
 * cramProgs, index-aligned with words. Initialize is started from the constructor on a background
 * task; it loads the words, zeroes the counters and shows the first question through
 * NexterKanjiCram. QuestionAnswered credits the previous word on a correct answer, asks
 * getNextIndex for the next index, and hands the new view to the page view model on the main
 * thread. getNextIndex alternates between pairs of words up to a threshold of about half the
 * configured question count, then picks words at random until each reaches
 * NexterKanjiCram.MaxProgForKanji, and raises QuizDone when all have.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Maui.ApplicationModel;
using Shared.Helpers;
using Shared.Model.SqlEntities;
using Shared.Pages;
using Shared.Pages.AppSpecific.Kanji;
using Shared.Pages.Quizzes;

namespace Shared.Model
{
    public class KanjiCramQuizModel : QuizModel
    {
		public override event EventHandler<EventArgs> QuizWillClose;
		public override event EventHandler<EventArgs> QuizDone;
		public override event EventHandler<EventArgs> InstructionUpdated;
		public override event EventHandler<EventArgs> HintChanged;
		public override event EventHandler<EventArgs> ViewLoaded;
		public override event EventHandler<EventArgs> HintDidClose;

        private Random random = new Random();
        private int groupPK;
        private string currentLessonSummary;

        /// <summary>
        /// Kept in the order DB.GetWords returns, since this model does not sort; cramProgs must
        /// stay index-aligned with it.
        /// </summary>
        private List<W> words;
        private List<int> cramProgs;
        private int currentTwoIndexOne;
        private int currentTwoIndexTwo;
        private int lastIndex;
        private bool currentTwoDone;

        private QuizPageViewModel quizPageViewModel;

		/// <summary>
		/// Initialize is not awaited, so words and cramProgs are filled only after the constructor
		/// has returned.
		/// </summary>
		public KanjiCramQuizModel(QuizPageViewModel quizPageViewModel, int groupPK)
        {
            this.quizPageViewModel = quizPageViewModel;
            this.groupPK = groupPK;

			Task.Run(async () =>
			{
				await Initialize();
			});
        }

        /// <summary>
        /// Pair threshold is ceil((WORDQUESTIONCOUNT + 1) / 2), e.g. a count of 4 gives ceil(2.5),
        /// which is 3; after the pair phase, the random phase carries words on towards
        /// MaxProgForKanji.
        /// </summary>
        private int GetProgressBeforeAddingTwoMore()
        {
            SETTINGS dBSettings = DB.GetSettings();
            return (int)Math.Ceiling(((double)dBSettings.WORDQUESTIONCOUNT + 1.0) / 2.0);
        }

        public override async Task Initialize()
        {
            words = (await DB.GetWords(groupPK).ConfigureAwait(false));

            // Fewer than two words only sets completion to 100; the method still reads words[0]
            // afterwards.
            if (words.Count < 2)
            {
                CompletionPercentage = 100;
            }

            cramProgs = new List<int>();
            words.ForEach(o => { cramProgs.Add(0); });

            currentTwoIndexOne = 0;
            currentTwoIndexTwo = 1;
            lastIndex = 0;

            W first = words[0];
            int firstProg = cramProgs[0];
            QuizMode firstMode = NexterKanjiCram.GetNext(random, first, firstProg);

            bool useDelay = false;
            // Unlike the kana model, the hint result is not passed on to SetDataForMode.
            ShowHintIfNeeded(first, 0, useDelay);

            SetDataForMode(first, this, firstMode, firstProg, true);

			// Initialize runs off the main thread, so the view is handed over through MainThread.
			MainThread.BeginInvokeOnMainThread(() =>
			{
				quizPageViewModel.QuestionAnswerView = QuestionAnswerView;
			});

			currentLessonSummary = $"Cram {words[0].J}|{words[0].ENG} {firstMode}";
		}

        /// <summary>
        /// Opens the details page for the given kanji string, passing -1 as its first argument, on
        /// the main thread without animation.
        /// </summary>
        public override void SegueToReadingsPage(string kj)
        {
			MainThread.BeginInvokeOnMainThread(async () =>
			{
				await quizPageViewModel.Navigation.PushAsync(new KanjiDetailsPage(-1, kj), false).ConfigureAwait(false);
			});
        }

        public override void RunCodeBeforeQuizIsClosedViaBackButton()
        {
            QuizWillClose?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Returns -1 after raising QuizDone when every word is at MaxProgForKanji, otherwise the
        /// next index; exceptions are swallowed and newIndex is returned as it stood.
        /// </summary>
        private int getNextIndex()
        {
			int newIndex = 0;

            try
            {
                if (DoneLearning())
                {
                    Task.Run(async () =>
                    {
                        await DB.SetFIRSTLESSONCOMPLETED();
                    });

                    QuizDone?.Invoke(this, new EventArgs());
                    return -1;
                }

                int progressBeforeAddingTwoMore = GetProgressBeforeAddingTwoMore();

                if (!currentTwoDone)
                {


                    // Example with threshold 3, pair (0,1): with lastIndex 1 and counters [2,1],
                    // this returns 0; with lastIndex 0 and counters [3,1], the next test returns
                    // 1.
                    if (lastIndex == currentTwoIndexTwo && cramProgs[currentTwoIndexOne] < progressBeforeAddingTwoMore)
                    {
                        return currentTwoIndexOne;
                    }

                    if (lastIndex == currentTwoIndexOne && cramProgs[currentTwoIndexTwo] < progressBeforeAddingTwoMore)
                    {
                        return currentTwoIndexTwo;
                    }

                    if (cramProgs[currentTwoIndexOne] < progressBeforeAddingTwoMore || cramProgs[currentTwoIndexTwo] < progressBeforeAddingTwoMore)
                    {
                        return (lastIndex == currentTwoIndexOne) ? currentTwoIndexTwo : currentTwoIndexOne;
                    }

                    // Once both of the pair are at the threshold, another word below it starts a
                    // new pair via setNextTwoForCram; otherwise the pair phase ends for good.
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

				// Random phase: draws until the index differs from lastIndex and is below
				// MaxProgForKanji, stopping after 100 draws with the last draw as the result.
				int failsafe = 0;
                newIndex = lastIndex;
                while (newIndex == lastIndex || cramProgs[newIndex] >= NexterKanjiCram.MaxProgForKanji(words[newIndex]))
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
        /// Percentage of capped counters over summed maxima, truncated, e.g. maxima [4,4] and
        /// counters [4,1] give 5/8, which is 62.
        /// </summary>
        public override void SetProgress()
        {
            int index = 0;
            int currentCount = 0;
            int totalCount = 0;

            words.ForEach(o =>
            {
                int progForWord = NexterKanjiCram.MaxProgForKanji(o);
                totalCount += progForWord;
                currentCount += Math.Min(progForWord, cramProgs[index]);
                index++;
            });

            quizPageViewModel.CompletionPercentage = (int)(((double)currentCount / (double)totalCount) * 100);
        }

        private bool DoneLearning()
        {
            int index = 0;
            bool allLearned = true;

            cramProgs.ForEach(o =>
            {
                if (cramProgs[index] < NexterKanjiCram.MaxProgForKanji(words[index]))
                {
                    allLearned = false;
                }
                index++;
            });

            return allLearned;
        }

        /// <summary>
        /// Picks the first two indices in list order whose counters are below the threshold; if
        /// only one is found, currentTwoIndexTwo keeps its old value, and the result is true when
        /// at least one was found.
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
        /// Credits the word shown last, capped at its maximum, before getNextIndex reads the
        /// counters; lastIndex moves to the new index only at the end.
        /// </summary>
        public override void QuestionAnswered(bool correctly)
        {
            if (correctly && cramProgs[lastIndex] < NexterKanjiCram.MaxProgForKanji(words[lastIndex]))
            {
                cramProgs[lastIndex]++;
            }

            int nextIndex = getNextIndex();
            if (nextIndex == -1)
            {
                return;
            }
            W next = words[nextIndex];
            QuizMode mode = NexterKanjiCram.GetNext(random, next, cramProgs[nextIndex]);

            ShowHintIfNeeded(next, cramProgs[nextIndex], false);

            SetDataForMode(next, this, mode, cramProgs[nextIndex], true);
            currentLessonSummary = $"Cram {next.J}|{next.ENG} {mode}";

            System.Console.WriteLine(currentLessonSummary);

			MainThread.BeginInvokeOnMainThread(() =>
			{
				quizPageViewModel.QuestionAnswerView = QuestionAnswerView;
			});

            // Assigned after the view is built so the next answer credits this word.
            lastIndex = nextIndex;
        }

        public void ShowHint(int hintId, bool useDelay = false)
        {
            quizPageViewModel.ShowHint(hintId, useDelay);
        }

        private void ShowHintIfNeeded(W k, int prog, bool useDelay = false)
        {
            if (k.HINTID > 0 && prog == 0)
            {
                ShowHint(k.HINTID, useDelay);
            }
        }
    }
}
