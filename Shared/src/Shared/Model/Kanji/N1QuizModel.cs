/*
 * Runs a quiz over the words of a group as a list of N1Question items, asked in the order the
 * database returns them. Initialize builds the list and shows the first item; QuestionAnswered
 * records misses in missedQuestions, removes them again on a correct answer, and asks
 * SetNextQuestion what comes next. Missed items are asked again before the quiz moves on, and
 * QuizDone is raised when SetNextQuestion returns null. ShowCurrentQuestion loads the item's
 * progress record and builds the view only for word items whose KTOE_CRAM is 0.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Maui.ApplicationModel;
using Shared.Helpers;
using Shared.Model.SqlEntities;
using Shared.Pages;
using Shared.Pages.Quizzes;

namespace Shared.Model
{
    public class N1QuizModel : QuizModel
    {
        public override event EventHandler<EventArgs> ViewLoaded;
        public override event EventHandler<EventArgs> HintDidClose;
		public override event EventHandler<EventArgs> QuizWillClose;
		public override event EventHandler<EventArgs> QuizDone;
		public override event EventHandler<EventArgs> InstructionUpdated;
		public override event EventHandler<EventArgs> HintChanged;

        private string GlobalLogDescription = "N1QuizModel.cs";

        private int groupId;
        private string currentLessonSummary;

        /// <summary>
        /// Questions are shown in insertion order; SortOrder is stored on each item but not used
        /// for ordering here.
        /// </summary>
        private List<N1Question> questions = new List<N1Question>();
        private List<N1Question> missedQuestions = new List<N1Question>();
        private QuizPageViewModel quizPageViewModel;
        private N1Question currentQuestion;
        /// <summary>
        /// Position of the furthest item reached in questions; it does not move while missed items
        /// are being asked again.
        /// </summary>
        private int currentQuestionIndex;

        public N1QuizModel(QuizPageViewModel quizPageViewModel, int groupId)
        {
            this.quizPageViewModel = quizPageViewModel;
            this.groupId = groupId;

            Task.Run(async () =>
            {
                await Initialize();
            });
        }

        public override async Task Initialize()
        {
            (await DB.GetWords(groupId).ConfigureAwait(false)).ForEach(o => questions.Add(new N1Question(N1QuestionType.Word, o.SORTORDER, o.id, o.HINTID, o.PROG, o, "Word: " + o.J)));
            
            // An empty group leaves currentQuestion null and shows nothing.
            if (questions.Count > 0)
            {
                currentQuestion = questions[0];

                await ShowCurrentQuestion();
            }
        }

        public override void QuestionAnswered(bool correctly)
        {
            if (!correctly)
            {
                AddCurrentQuestionToMissedQuestions();
            }
            else
            {
                // Remove does nothing if the item was never missed.
                missedQuestions.Remove(currentQuestion);
            }

            var nextQuestion = SetNextQuestion();

            if (nextQuestion == null)
            {
                QuizDone?.Invoke(this, new EventArgs());
                return;
            }

            currentQuestion = nextQuestion;

            // The next question is shown on a background task that is not awaited, so
            // QuestionAnswered returns before the view is updated.
            Task.Run(async () =>
            {
                await ShowCurrentQuestion().ConfigureAwait(false);
            });
        }

        private void AddCurrentQuestionToMissedQuestions()
        {
            if (!missedQuestions.Contains(currentQuestion))
            {
                missedQuestions.Add(currentQuestion);
            }
        }

        /// <summary>
        /// Priority: first missed item other than the current one, then a special case at the end
        /// of the list, then the next unseen item, then null to finish.
        /// </summary>
        private N1Question SetNextQuestion()
        {
            var questionsSubtractCurrentQuestion = missedQuestions.Where(o => o != currentQuestion).ToList();

            if (questionsSubtractCurrentQuestion.Any())
            {
                return questionsSubtractCurrentQuestion[0];
            }

            // Here the only missed item is the current one at the last index, so the last other
            // question is returned to put one question between repeats, e.g. five questions with
            // the fifth missed return the fourth; after that, the fifth is the one missed item
            // that is not current and comes back through the first rule.
            if (missedQuestions.Count == 1 && (questions.Count == (currentQuestionIndex + 1)))
            {
                var otherQuestions = questions.Where(o => o != currentQuestion).ToList();
                return otherQuestions[otherQuestions.Count - 1];
            }

            if (currentQuestionIndex + 1 >= questions.Count)
            {
                return null;
            }

            currentQuestionIndex++;
            return questions[currentQuestionIndex];
        }

        private async Task ShowCurrentQuestion()
        {
            Prog prog = await DB.GetProg(currentQuestion.ProgId).ConfigureAwait(false);
            bool useDelay = false;
            // Progress 0 is passed, so any item with a positive hintId shows its hint every time
            // it is displayed.
            bool showHint = ShowHintIfNeeded(currentQuestion.hintId, 0, useDelay);

            if (currentQuestion.QuestionType == N1QuestionType.Word)
            {
                W w = (W)currentQuestion.QuestionObject;

                // The view is rebuilt only for word items whose progress record has KTOE_CRAM at
                // 0; otherwise the previous QuestionAnswerView is handed over again.
                if (prog.KTOE_CRAM == 0)
                {
                    SetDataForMode(w, this, QuizMode.Show, w.PROG, true, showHint);
                }
            }

            MainThread.BeginInvokeOnMainThread(() =>
            {
                quizPageViewModel.QuestionAnswerView = QuestionAnswerView;
            });
        }

        private bool ShowHintIfNeeded(int hintId, int prog, bool useDelay = false)
        {
            if (hintId > 0 && prog == 0)
            {
                ShowHint(hintId, useDelay);
				return true;
            }
			return false;
        }

        public void ShowHint(int hintId, bool useDelay = false)
        {
            quizPageViewModel.ShowHint(hintId, useDelay);
        }

        public override void SetProgress()
        {

        }

        public override void HintClosed()
        {
            
		}

        public override void SetInstructionText(string instruction)
		{
			quizPageViewModel.InstructionText = instruction;
		}

        public override void SegueToReadingsPage(string kj)
        {
        }

        public override string CurrentLessonSummary()
        {
            return currentLessonSummary;
        }

        public override void RunCodeBeforeQuizIsClosedViaBackButton()
        {
            QuizWillClose?.Invoke(this, new EventArgs());
        }
    }
}
