/*
 * Runs a two-step self-graded quiz card. The question shows k.J, the first bottom-button press
 * reveals k.E and switches to grading, and the user's grade then goes to the delegate.
 * TopButtonVisible doubles as the phase flag, so the bottom button means reveal before it is set
 * and correct after.
 */
namespace Shared.Pages.Quizzes.QuizViews;

using Shared.Model;
using Shared.Model.SqlEntities;
using System.Windows.Input;
using Microsoft.Maui.Controls;

public class SelfGradeKoreanKToEViewModel : QuizViewModelBase
{
    readonly K k;

    readonly IQuestionViewDelegate questionViewDelegate;

    string questionString;
    public string QuestionString
    {
        get => this.questionString;
        set => Set(ref this.questionString, value);
    }

    string answerString;
    public string AnswerString
    {
        get => this.answerString;
        set => Set(ref this.answerString, value);
    }

    string bottomButtonText;
    public string BottomButtonText
    {
        get => this.bottomButtonText;
        set => Set(ref this.bottomButtonText, value);
    }

    bool topButtonVisible;
    public bool TopButtonVisible
    {
        get => this.topButtonVisible;
        set => Set(ref this.topButtonVisible, value);
    }

    /// <summary>
    /// Reports an incorrect self-grade; a new Command is built on each read of the property.
    /// </summary>
    public ICommand TopButtonHit
    {
        get => new Command(() =>
        {
            this.questionViewDelegate.QuestionAnswered(false);
        });
    }

    public ICommand BottomButtonHit
    {
        get => new Command(() =>
        {
            if (this.TopButtonVisible)
            {
                this.questionViewDelegate.QuestionAnswered(true);
            }
            else
            {
                // Audio is skipped when the AUDIOSPEED setting is zero or negative.
                if (DB.GetSettings().AUDIOSPEED > 0)
                {
                    Global.Play(this.k);
                }
                
                this.questionViewDelegate.SetInstructionText("Grade your answer...");
                // Setting this flag makes the next bottom press take the correct-answer branch
                // above.
                this.TopButtonVisible = true;
                this.AnswerString = this.k.E;
                this.BottomButtonText = "Answered Correctly";
            }
        });
    }

    public SelfGradeKoreanKToEViewModel(IQuestionViewDelegate questionViewDelegate, K k)
    {
        this.k = k;
        this.questionViewDelegate = questionViewDelegate;
        questionViewDelegate.SetInstructionText("How do you say...");
        this.QuestionString = k.J;
        // Starts empty so nothing is revealed before the first bottom press.
        this.AnswerString = "";
        this.BottomButtonText = "Show Answer";
    }
}
