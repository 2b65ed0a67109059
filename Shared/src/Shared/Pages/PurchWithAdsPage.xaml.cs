/*
 * Code-behind for the purchase page. It builds the XAML, then passes the page's Navigation and
 * every constructor argument unchanged to a new PurchWithAdsViewModel, which becomes the binding
 * context.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;

namespace Shared.Pages;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class PurchWithAdsPage : ContentPage
{
    public PurchWithAdsPage(LessonSelectPageViewModel lessonSelectViewModel = null, ViewModel viewModelForClosingEvent = null, int levelNum = -1, bool showAlsoAvailInSettings = false)
    {
        InitializeComponent();
        BindingContext = new PurchWithAdsViewModel(Navigation, lessonSelectViewModel, viewModelForClosingEvent, levelNum, showAlsoAvailInSettings);
    }
}
