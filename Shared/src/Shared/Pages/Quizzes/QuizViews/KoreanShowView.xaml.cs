/*
 * Shows a quiz view whose bindings use a KoreanShowViewModel built from the constructor's delegate
 * and w.
 */
using Shared.Model;
using Shared.Model.SqlEntities;

namespace Shared.Pages.Quizzes.QuizViews;

public partial class KoreanShowView : ContentView
{
    public KoreanShowView(IQuestionViewDelegate questionViewDelegate, W w)
    {
        InitializeComponent();
        BindingContext = new KoreanShowViewModel(questionViewDelegate, w);
    }
}
