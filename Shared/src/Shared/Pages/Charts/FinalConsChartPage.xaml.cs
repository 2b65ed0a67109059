/*
 * Builds a XAML-compiled page whose binding context is a view model given the page's navigation
 * and the caller's title.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;

namespace Shared.Pages.Charts;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class FinalConsChartPage : ContentPage
{
    public FinalConsChartPage(string title)
    {
        InitializeComponent();

        BindingContext = new FinalConsChartPageViewModel(Navigation, title);
    }
}
