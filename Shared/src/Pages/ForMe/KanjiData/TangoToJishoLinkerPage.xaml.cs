/*
 * Builds the page's XAML layout, then binds a view model holding this page's navigation.
 */
using Shared;

namespace Shared.Pages.ForMe.KanjiData;


public partial class TangoToJishoLinkerPage : ContentPage
{
    public TangoToJishoLinkerPage()
    {
        InitializeComponent();
        BindingContext = new TangoToJishoLinkerViewModel(this.Navigation);
    }
}
