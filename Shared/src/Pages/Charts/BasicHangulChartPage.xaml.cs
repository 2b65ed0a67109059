/*
 * Builds the XAML page, then gives its navigation and title to a view model for binding.
 */
using Microsoft.Maui.Controls;

namespace Shared.Pages.Charts;

public partial class BasicHangulChartPage : ContentPage
{
	public BasicHangulChartPage(string title)
	{
		InitializeComponent();
		this.BindingContext = new BasicHangulChartPageViewModel(this.Navigation, title);
	}
}
