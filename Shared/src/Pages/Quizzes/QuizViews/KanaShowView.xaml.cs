/*
 * A quiz view whose XAML layout binds to a view model built from the constructor's arguments.
 */
using Microsoft.Maui.Controls;
using Shared.Model;
using Shared.Model.SqlEntities;

namespace Shared.Pages.Quizzes.QuizViews
{
    public partial class KanaShowView : ContentView
	{
		public KanaShowView (IQuestionViewDelegate questionViewDelegate, K k)
		{
			InitializeComponent();

            // Assigned after InitializeComponent so the XAML bindings resolve against this view
            // model.
            this.BindingContext = new KanaShowViewModel(questionViewDelegate, k);
		}
	}
}
