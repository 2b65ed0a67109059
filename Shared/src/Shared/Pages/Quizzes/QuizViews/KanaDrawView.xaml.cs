/*
 * Shows a drawing quiz view and sets its binding context to a KanaDrawViewModel built from the
 * constructor's arguments.
 */
using CommunityToolkit.Maui.Views;
using Shared.Model;
using Shared.Model.SqlEntities;

namespace Shared.Pages.Quizzes.QuizViews;

public partial class KanaDrawView : ContentView
{
	public KanaDrawView(IQuestionViewDelegate questionViewDelegate, K k, KanaCramQuizModel kanaCramQuizModel, HintVisibility hintVisibility, bool cramming, bool showingHint)
	{
		InitializeComponent();
        // Every argument passes to the view model unchanged and in the same order.
        BindingContext = new KanaDrawViewModel(questionViewDelegate, k, kanaCramQuizModel, hintVisibility, cramming, showingHint);
    }


}
