using System.Collections.Generic;
using Microsoft.Maui.Controls;
using Shared.Model.SqlEntities;

namespace Shared.Pages.Quizzes;
public partial class QuizPage : ContentPage
{

    /// <summary>
    /// Cram entry point; the view model picks the quiz model from the contents of g.
    /// </summary>
    public QuizPage(G g)
	{
		InitializeComponent();

		// Remove the Navigation bar, or the containing page will be wrong in size
		NavigationPage.SetHasNavigationBar(this, false);
		BindingContext = new QuizPageViewModel(Navigation, g);
	}

    /// <summary>
    /// Review entry point; reviewAllMode is passed through to the view model unchanged.
    /// </summary>
    public QuizPage(List<Prog> reviewProgs, bool reviewAllMode)
    {
        InitializeComponent();

        // Remove the Navigation bar, or the containing page will be wrong in size
        NavigationPage.SetHasNavigationBar(this, false);
        BindingContext = new QuizPageViewModel(Navigation, reviewProgs, reviewAllMode);
    }
}
