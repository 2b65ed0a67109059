/*
 * The page loads its XAML-built layout, then binds it to a view model built with the page's own
 * Navigation, which the view model passes unchanged to its base.
 */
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
}
////____________________________________________________________________________
