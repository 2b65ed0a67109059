/*
 * Code-behind for a MAUI page that builds its view model from the navigation, the page itself and
 * two flags, and lets callers jump the list to a row before showing it.
 */
using Microsoft.Maui.Controls;
using Shared.Pages.Rows;

namespace Shared.Pages.AppSpecific.Kanji;

public partial class KanjiTabletGridPage : ContentPage
{
    public KanjiTabletGridPage(INavigation navigation, bool showQA, bool isCustomReviewMode)
    {
        InitializeComponent();
        BindingContext = new KanjiTabletGridPageViewModel(navigation, this, showQA, isCustomReviewMode);
    }

    public void ScrollToRow(KanjiListRowData scrollToRow)
    {
        if (scrollToRow != null)
        {
            listView.ScrollTo(scrollToRow, ScrollToPosition.Start, false);
        }
        // The list is shown even when the row is null, so callers can reveal it without scrolling.
        listView.IsVisible = true;
    }

    private void Entry_TextChanged(object sender, TextChangedEventArgs e)
    {
    }
}
