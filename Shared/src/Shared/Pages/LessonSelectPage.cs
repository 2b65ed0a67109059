/*
 * Shows the lessons of one level in a list bound to a view model built from the level's key,
 * number and color. It refreshes the view model whenever the page reappears, and scrolls the list
 * when the view model asks it to, placing the ready-to-learn lesson near the top.
 */
using Shared.Pages;
using Shared.Pages.Rows;
using Shared.EventArguments;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Controls.PlatformConfiguration.AndroidSpecific;
using System;
using System.Runtime.CompilerServices;
using System.Security.AccessControl;
using System.Threading.Tasks;
using SQLite;
using System.Collections.ObjectModel;

namespace Shared.Pages;


[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class LessonSelectPage : ContentPage
{
    private LessonSelectPageViewModel viewModel;
    /// <summary>
    /// Lets OnAppearing skip the refresh on the page's first showing, so RefreshUI runs only on
    /// later appearances.
    /// </summary>
    private bool initialLoad = true;

    protected override void OnAppearing()
    {
        base.OnAppearing();
        if (!initialLoad)
        {
            // Runs on a background task without awaiting, so OnAppearing returns at once.
            Task.Run(async () => { await viewModel.RefreshUI(); });
        }
        initialLoad = false;
    }

    public LessonSelectPage(int levelPk, int levelNum, Microsoft.Maui.Graphics.Color levelColor)
    {
        InitializeComponent();

        viewModel = new LessonSelectPageViewModel(Navigation, levelPk, levelNum, levelColor);
        BindingContext = viewModel;

        ((LessonSelectPageViewModel)BindingContext).OnScrollToRow = (args) =>
        {
            // The list view is changed only on the main thread.
            MainThread.BeginInvokeOnMainThread(() => {
                var list = listView.ItemsSource as ObservableCollection<LessonRowData>;
                int index = 0;
                if (args.ReadyToLearnLesson != null)
                {
                    index = list.IndexOf(args.ReadyToLearnLesson);
                    // Example: with the ready lesson at index 3, the list scrolls to row 2, while
                    // index 0 stays 0.
                    if (index > 0)
                    {
                        index -= 1; // there's about 1 row of space between the nav bar and the top row
                    }
                }
                // With an empty list the count is 0, so nothing scrolls.
                if (list.Count > index)
                {
                    listView.ScrollTo(list[index], ScrollToPosition.MakeVisible, false);
                }
            });
        };
    }
}
