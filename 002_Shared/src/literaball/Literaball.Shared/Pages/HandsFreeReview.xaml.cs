using Shared.Controls;
using SharedClasses;

namespace Shared.Pages;
////____________________________________________________________________________
public partial class HandsFreeReview : ContentPage
{
	public HandsFreeReview()
	{
		InitializeComponent();
		BindingContext = new HandsFreeReviewViewModel(Navigation);
	}
}
////____________________________________________________________________________
public class HandsFreeReviewViewModel : ViewModel
{
	public HandsFreeReviewViewModel(INavigation navigation)
		: base(navigation)
	{
	}

	// Bound to HandsFreeQuiz, which starts with these values and only stores them: questions follow one another by themselves.
	public bool AutoNextMode { get; set; } = true;
	public double PercentComplete { get; set; }
	public string StatusString { get; set; } = "NA";
	public System.Windows.Input.ICommand QuizPercentUpdatedCommand { get; set; }
}
////____________________________________________________________________________
