/*
 * Displays a quiz question through XAML bound to a view model built from the constructor
 * arguments.
 */
using Shared.Model;
using Shared.Model.SqlEntities;

namespace Shared.Pages.Quizzes.QuizViews;

public partial class KanjiShowView : ContentView
{
	public KanjiShowView(IQuestionViewDelegate questionViewDelegate, W w)
    {
		InitializeComponent();
		// Assigned after InitializeComponent so the loaded bindings target this view model.
		BindingContext = new KanjiShowViewModel(questionViewDelegate, w);
    }
}
