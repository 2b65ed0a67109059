using Microsoft.Maui.Controls;
using Shared.Pages.JishoPages;
using Shared.ViewModels;
using SharedClasses.Constants;
using zJishoData.Models.BasicDataFileItems;

namespace Shared.Pages.Charts;

public partial class BasicHangulChartPage : ContentPage
{
	public BasicHangulChartPage(string title)
	{
		InitializeComponent();
		this.BindingContext = new BasicHangulChartPageViewModel(this.Navigation, title);
	}
}
