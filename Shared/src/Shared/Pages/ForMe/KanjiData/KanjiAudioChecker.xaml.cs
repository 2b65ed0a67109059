/*
 * Builds the page's XAML view, then binds it to a view model that receives this page's navigation.
 */
namespace Shared.Pages.ForMe.KanjiData;

public partial class KanjiAudioChecker : ContentPage
{
    public KanjiAudioChecker()
    {
        InitializeComponent();
        BindingContext = new KanjiAudioCheckerViewModel(Navigation);
    }
}
