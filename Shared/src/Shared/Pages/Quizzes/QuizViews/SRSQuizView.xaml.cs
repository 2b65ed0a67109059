/*
 * Builds the view's XAML content, then binds it to a view model that receives the delegate and
 * quiz data.
 */
using Shared.Model;
using Shared.Model.SqlEntities;

namespace Shared.Pages.Quizzes.QuizViews;

public partial class SRSQuizView : ContentView
{
    public SRSQuizView(IQuestionViewDelegate questionViewDelegate, W w, Prog prog)
    {
        InitializeComponent();
        // Passes this view's Navigation so the view model can navigate relative to this view.
        BindingContext = new SRSQuizViewModel(this.Navigation, questionViewDelegate, w, prog);
    }
}
