/*
 * Shows the verb list page, bound to a new VerbListViewModel that uses this page's navigation.
 */
namespace Shared.Pages.AppSpecific.SpanishVerbs;

public partial class VerbListPage : ContentPage
{
    public VerbListPage()
    {
        InitializeComponent();

        BindingContext = new VerbListViewModel(Navigation);
    }
}
