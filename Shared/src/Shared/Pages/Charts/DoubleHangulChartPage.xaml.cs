/*
 * Builds the page, binding it to a view model given its navigation and title.
 */
namespace Shared.Pages.Charts;

public partial class DoubleHangulChartPage : ContentPage
{
	public DoubleHangulChartPage(string title)
	{
		InitializeComponent();
		BindingContext = new Charts.DoubleHangulChartPageViewModel(Navigation, title);
	}

}
