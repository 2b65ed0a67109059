/*
 * Carries one quiz item for N1QuizModel: its type, sort order, id, hint id, the id used to load
 * its progress record, the underlying object and a summary text; the constructor only copies its
 * arguments into public fields.
 */
using Shared.Helpers;
using Shared.Model.SqlEntities;
using Shared.Pages;
using Shared.Pages.Quizzes;

namespace Shared.Model
{
    public class N1Question
    {
        public N1QuestionType QuestionType;
        public int SortOrder;
        public int Id;
        public int hintId;
        public int ProgId;

        /// <summary>
        /// Typed as object; N1QuizModel casts it to W when QuestionType is Word.
        /// </summary>
        public object QuestionObject;
        public string QuestionSummary;

        public N1Question(N1QuestionType questionType, int sortOrder, int id, int hintId, int progId, object questionObject, string questionSummary)
        {
            QuestionType = questionType;
            SortOrder = sortOrder;
            Id = id;
            this.hintId = hintId;
            ProgId = progId;
            QuestionObject = questionObject;
            QuestionSummary = questionSummary;
        }
    }
}
