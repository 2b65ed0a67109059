/*
 * Contract for a question model that exposes which QuizMode it uses.
 */
namespace Shared.Model
{
    public interface IQuestionModel
    {
        QuizMode QuizMode { get; }
    }
}
