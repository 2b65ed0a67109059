/*
 * Code-behind for the kanji drawing quiz view. After the XAML is built, it passes all arguments to
 * a KjDrawViewModel, which becomes the binding context.
 */
using Microsoft.Maui.Controls;
using Shared.Model;
using Shared.Model.SqlEntities;

namespace Shared.Pages.Quizzes.QuizViews;

public partial class KjDrawView : ContentView
{
    public KjDrawView(IQuestionViewDelegate questionViewDelegate, W w, QuizMode mode, int progress, bool cramming)
    {
        InitializeComponent();

        BindingContext = new KjDrawViewModel(questionViewDelegate, w, mode, progress, cramming);
    }
}
