
/*
 * Page that binds to a NewJishoViewModel built from its own navigation and the given
 * JParserViewModel.
 */
namespace Shared.Pages.ForMe.JParser;

public partial class NewJishoView : ContentPage
{
    public NewJishoView(JParserViewModel viewModel)
    {
        InitializeComponent();
        BindingContext = new NewJishoViewModel(this.Navigation, viewModel);
    }
}
