/*
 * Builds the question view for the current quiz item. ReviewAllReviewData pairs a Prog with the
 * direction being reviewed. The abstract QuizModel is the base for concrete quizzes: each calls
 * one of the three SetDataForMode overloads (kana, N1 word, kanji word). Each overload records the
 * mode and item, builds the view that matches the QuizMode, and calls the subclass's SetProgress.
 * Views receive `this` as their IQuestionViewDelegate and report back through QuestionAnswered and
 * the other abstract members.
 */
using GalaSoft.MvvmLight.Messaging;
using Microsoft.Maui.Controls;
using Plugin.InAppBilling;
using Shared.Helpers;
using Shared.Model.SqlEntities;
using Shared.Pages.Quizzes;
using Shared.Pages.Quizzes.QuizViews;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Shared.Model
{
    /// <summary>
    /// Holds one Prog and the EToK flag naming which of its directions is under review. Both fields
    /// are public and writable.
    /// </summary>
    public class ReviewAllReviewData
    {
        public Prog Prog;
        public bool EToK;

        public ReviewAllReviewData(Prog prog, bool eToK)
        {
            Prog = prog;
            EToK = eToK;
        }
    }

    public abstract class QuizModel : IQuestionViewDelegate
    {
        /// <summary>
        /// Set by SetDataForMode before SetProgress runs, so subclasses can read the current mode
        /// and item there. currentProg is not assigned in this class.
        /// </summary>
        internal QuizMode currentQuizMode;
        internal K currentK;
        internal W currentW;
        internal Prog currentProg;
        public int CompletionPercentage { get; protected set; }
        public string Instruction { get; protected set; } = string.Empty;
        public IQuestionModel QuestionModel { get; protected set; }
        public Microsoft.Maui.Controls.View QuestionAnswerView { get; protected set; }
        public Hint Hint { get; protected set; }

        public abstract event EventHandler<EventArgs> ViewLoaded;
        public abstract event EventHandler<EventArgs> QuizWillClose;
        public abstract event EventHandler<EventArgs> QuizDone;
        public abstract event EventHandler<EventArgs> InstructionUpdated;
        public abstract event EventHandler<EventArgs> HintChanged;
        public abstract event EventHandler<EventArgs> HintDidClose;

        public abstract Task Initialize();
        public abstract void SetProgress();
        public abstract void HintClosed();

        /// <summary>
        /// The four kana drawing modes build the same view and differ only in HintVisibility, from
        /// Show through Partial and AlmostHidden to Hidden. A mode with no case here leaves
        /// QuestionAnswerView as the previous view.
        /// </summary>
        protected void SetDataForMode(K k, KanaCramQuizModel kanaCramQuizModel, QuizMode mode, int progress, bool cramming, bool showingHint)
        {
            Global.ActivityLogger.LogQuizLoad("QuizModel.cs", $"quiz: {k.J} mode: {mode} progress: {progress} cramming: {cramming}");

            currentQuizMode = mode;
            currentK = k;
            switch (mode)
            {
                case QuizMode.KanaShow:
                    this.QuestionAnswerView = new Shared.Pages.Quizzes.QuizViews.KanaShowView(this, k);
                    break;
                case QuizMode.KanaDraw100:
                    this.QuestionAnswerView = new Shared.Pages.Quizzes.QuizViews.KanaDrawView(this, k, kanaCramQuizModel, HintVisibility.Show, cramming, showingHint);
                    break;
                case QuizMode.KanaDraw70:
                    this.QuestionAnswerView = new Shared.Pages.Quizzes.QuizViews.KanaDrawView(this, k, kanaCramQuizModel, HintVisibility.Partial, cramming, showingHint);
                    break;
                case QuizMode.KanaDraw20:
                    this.QuestionAnswerView = new Shared.Pages.Quizzes.QuizViews.KanaDrawView(this, k, kanaCramQuizModel, HintVisibility.AlmostHidden, cramming, showingHint);
                    break;
                case QuizMode.KanaDraw0:
                    this.QuestionAnswerView = new Shared.Pages.Quizzes.QuizViews.KanaDrawView(this, k, kanaCramQuizModel, HintVisibility.Hidden, cramming, showingHint);
                    break;
                case QuizMode.KanaEToK:
                case QuizMode.KanaKeyboard:
                    // Both lists are loaded synchronously by blocking on the DB tasks, then handed
                    // to the view.
                    var kanasLearned = DB.GetLearnedKanas().GetAwaiter().GetResult();
                    var kanas = DB.GetKanas().GetAwaiter().GetResult();

                    // Progress 0–2 uses multiple choice and 3 or more does not. The fourth
                    // argument is true for EToK and keyboard modes and false for KanaKToE, which
                    // never uses multiple choice.
                    var useMultipleChoice = progress < 3;
                     this.QuestionAnswerView = new Shared.Pages.Quizzes.QuizViews.KanaFourButtonView(this, k, true, cramming, kanas, kanasLearned, mode,
                        useMultipleChoice);
                    break;
                case QuizMode.KanaKToE:
                    var kanasLearnedKtoE = DB.GetLearnedKanas().GetAwaiter().GetResult();
                    var kanasKToE = DB.GetKanas().GetAwaiter().GetResult();
                     this.QuestionAnswerView = new Shared.Pages.Quizzes.QuizViews.KanaFourButtonView(this, k, false, cramming, kanasKToE, kanasLearnedKtoE, mode,
                                                false);
                    break;
                case QuizMode.SelfGradeKanaKToE:
                    this.QuestionAnswerView=  new Shared.Pages.Quizzes.QuizViews.SelfGradeKoreanKToEView(this, k);
                    break;
            }

            // Runs after the view is assigned, so the subclass's SetProgress sees the new mode and
            // view.
            SetProgress();
        }
        /// <summary>
        /// Only KjShow builds a view here. Any other mode still updates currentQuizMode and
        /// currentW and calls SetProgress, but keeps the earlier QuestionAnswerView.
        /// </summary>
        protected void SetDataForMode(W w, N1QuizModel n1QuizModel, QuizMode quizMode, int progress, bool cramming, bool showingHint)
        {
            Global.ActivityLogger.LogQuizLoad("QuizModel.cs from N1QuizModel", $"quiz: {w.J} mode: {quizMode} progress: {progress} cramming: {cramming}");

            currentQuizMode = quizMode;
            currentW = w;
            switch (quizMode)
            {
                case QuizMode.KjShow:
                    this.QuestionAnswerView = new KoreanShowView(this, w);
                    break;
            }

            SetProgress();
        }
        /// <summary>
        /// Word overload used by kanji quizzes. It covers the modes returned by
        /// NexterKanjiCram.GetNext and its drawing variants.
        /// </summary>
        protected void SetDataForMode(W w, KanjiCramQuizModel kanjiCramQuizModel, QuizMode quizMode, int progress, bool cramming, List<W> allLearnedWords = null)
        {
            Global.ActivityLogger.LogQuizLoad("QuizModel.cs", $"quiz: {w.J} mode: {quizMode} progress: {progress} cramming: {cramming}");

            currentQuizMode = quizMode;
            currentW = w;
            switch (quizMode)
            {
                case QuizMode.KjShow:
                    QuestionAnswerView = new Shared.Pages.Quizzes.QuizViews.KanjiShowView(this,w);
                    break;
                case QuizMode.KjToKToE:
                case QuizMode.KjAndKToE:
                    this.QuestionAnswerView = new Shared.Pages.Quizzes.QuizViews.KjWideButtonView(this,w, quizMode, cramming);
                    break;
                // No view is built for these two modes, so the previous QuestionAnswerView stays
                // in place.
                case QuizMode.EToKj:
                case QuizMode.KjToE:
                    break;
                case QuizMode.EToKToKj:
                case QuizMode.EAndKToMulti: // NexterKanjiCram's single-kanji modes; KjDrawViewModel shows them
                case QuizMode.EAndKToDraw:
                case QuizMode.KjDraw100:
                case QuizMode.KjDraw70:
                case QuizMode.KjDraw20:
                case QuizMode.KjDraw0:
                    // Progress is forwarded so the drawing view receives the item's position in
                    // the cram sequence.
                    this.QuestionAnswerView = new Shared.Pages.Quizzes.QuizViews.KjDrawView(this,w, quizMode, progress, cramming);
                    break;
            }

            SetProgress();
        }
        /// <summary>
        /// Called by the view with the user's result. Subclasses decide how this updates progress
        /// and what comes next.
        /// </summary>
        public abstract void QuestionAnswered(bool correctly);
        public abstract void SetInstructionText(String instruction);
        public abstract String CurrentLessonSummary();
        public abstract void RunCodeBeforeQuizIsClosedViaBackButton();
        public abstract void SegueToReadingsPage(string kj);
    }
}
