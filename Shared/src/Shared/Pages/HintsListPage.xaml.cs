using Shared.Model.SqlEntities;
using System.Collections.ObjectModel;
using Shared.Pages.Rows;
using Color = Microsoft.Maui.Graphics.Color;

namespace Shared.Pages;

public partial class HintsListPage : ContentPage
{
    public HintsListPage(L level, int currentLevel, int currentLesson = -1)
    {
        InitializeComponent();
        NavigationPage.SetHasNavigationBar(this, false);

        BindingContext = new HintsListViewModel(Navigation, level, currentLevel, currentLesson);

        // Setting a delegate to be called from the viewModel to scroll to the appropriate row from the list-
        // this has to be done this way since the list works with MVVM binding, while scrolling needs a direct
        // instance of the list control.
        ((HintsListViewModel)BindingContext).OnScrollToRow =
            (args) =>
            {
                // Scroll must wait for UI rendering of the list to be completed
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    // The cast assumes the list is bound to an ObservableCollection of
                    // HintsListRow.
                    var list = listView.ItemsSource as ObservableCollection<HintsListRow>;
                    if (args.ScrollToHint != null)
                    {
                        var scrollToHintIndex = list.IndexOf(args.ScrollToHint);
                        // Scrolls to the row three above the target so the hint is not pinned to
                        // the top edge. For example, a hint at index 10 puts row 7 at the start.
                        // Targets in the first four rows, or not found (IndexOf gives -1), cause
                        // no scroll.
                        scrollToHintIndex -= 3;
                        if (scrollToHintIndex > 0 && list.Count > scrollToHintIndex)
                            listView.ScrollTo(list[scrollToHintIndex], ScrollToPosition.Start, false);
                    }
                });
            };
    }
}
