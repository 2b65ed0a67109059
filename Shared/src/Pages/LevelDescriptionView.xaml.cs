/*
 * Builds the level description page and binds it to a view model for one level row.
 */
using Shared.Controls;


namespace Shared.Pages;

public partial class LevelDescriptionView
{
    public LevelDescriptionView(LevelRowData levelRowData)
    {
        InitializeComponent();

        // Set after InitializeComponent so bindings attach to already-loaded XAML elements.
        BindingContext = new LevelDescriptionViewModel(Navigation, levelRowData);
    }

}
