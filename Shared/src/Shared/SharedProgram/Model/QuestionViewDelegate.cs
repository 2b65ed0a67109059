/*
 * Question view callbacks: report answers, set instructions, open readings, plus hint-closed,
 * quiz-closing and quiz-done events.
 */
namespace Shared.Model
{
    public interface IQuestionViewDelegate
    {
        event EventHandler<EventArgs> HintDidClose;
        event EventHandler<EventArgs> QuizWillClose;
        void QuestionAnswered(bool correctly);
        void SetInstructionText(string instruction);
        void SegueToReadingsPage(string kj);
        event EventHandler<EventArgs> QuizDone;
    }
}
