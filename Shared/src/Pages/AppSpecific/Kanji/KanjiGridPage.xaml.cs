/*
 * Code-behind that passes navigation, review flags and learned words to a view model, which later
 * calls back to scroll and reveal the list.
 */
using Shared.Model;
using Shared.Pages.Rows;
using SharedClasses;
using System.Collections.Generic;

namespace Shared.Pages.AppSpecific.Kanji;

public partial class KanjiGridPage : ContentPage
{
	public KanjiGridPage(INavigation navigation, bool showQA, bool isCustomReviewMode, List<Model.SqlEntities.Prog> allLearnedWords)
	{
		InitializeComponent();

        // Passing this lets the view model call ScrollToRow.
        this.BindingContext = new KanjiGridPageViewModel(navigation,this, showQA, isCustomReviewMode, allLearnedWords);
    }

    public void ScrollToRow(KanjiListRowData scrollToRow)
    {
        if (scrollToRow != null)
        {
            listView.ScrollTo(scrollToRow, ScrollToPosition.MakeVisible, false);
        }
        // The list is shown even when scrollToRow is null, just without scrolling.
        listView.IsVisible = true;
    }

    private void Entry_TextChanged(object sender, TextChangedEventArgs e)
    {

    }
}
