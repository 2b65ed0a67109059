/*
 * Lists the hints of one level sorted by lesson, then by sort order, loading them off the UI
 * thread and adding the rows on the main thread. After loading, it asks the view through
 * OnScrollToRow to scroll to the first hint at or past the current lesson. Selecting a row logs it
 * and opens the hint pop-up. HintDone closes the pop-up and clears the selection, so the same row
 * can be chosen again.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Shared.EventArguments;
using Shared.Model;
using Shared.Model.SqlEntities;
using Shared.Pages.Rows;

namespace Shared.Pages;

public class HintsListViewModel : ViewModel
{
    private readonly int levelNum;
    private readonly int currentLesson;

    private HintsListRow selectedRow;
    private string hintTitle;
    private string hintData;
    private bool hintViewVisible;
    private bool showBlurredBackground = true;

    public HintsListViewModel(INavigation navigation, L level, int currentLevel, int currentLesson) : base(navigation)
    {
        loggerViewDescription = "Hints List Page";

        // A given level's sortOrder wins; with a null level, the currentLevel number is used.
        levelNum = level != null ? level.sortOrder : currentLevel;
        this.currentLesson = currentLesson;

        Task.Run(async () =>
        {
            await LoadData();
        });
    }

    public ObservableCollection<HintsListRow> RowDatas { get; } = new();

    public Action<ScrollToRowEventArgs> OnScrollToRow { get; set; }

    private async Task LoadData()
    {
        List<Hint> hints = (await DB.GetAllHints())
            .Where(o => o.Level == levelNum)
            .OrderBy(o => o.Lesson)
            .ThenBy(o => o.SortOrder)
            .ToList();

        MainThread.BeginInvokeOnMainThread(() =>
        {
            hints.ForEach(o => RowDatas.Add(new HintsListRow(o)));

            // The rows are in lesson order, so this is the earliest hint at or after the current
            // lesson.
            HintsListRow currentLessonRow = RowDatas.FirstOrDefault(o => o.hint.Lesson >= currentLesson);
            // A currentLesson of 0 or less never scrolls, and neither does a lesson past every
            // hint.
            if (currentLesson > 0 && currentLessonRow != null)
            {
                // If the view has not set the callback yet, the ?. skips the call and no scroll
                // happens.
                OnScrollToRow?.Invoke(new ScrollToRowEventArgs(currentLessonRow));
            }
        });
    }

    public HintsListRow SelectedRow
    {
        get => selectedRow;
        set
        {
            Set(ref selectedRow, value);
            if (value != null)
            {
                Global.ActivityLogger.LogPageSegue(loggerViewDescription, "hint selected: " + value.hint.Title);
                HintTitle = value.hint.Title;
                HintData = value.hint.Data;
                HintViewVisible = true;
            }
        }
    }

    public string HintTitle
    {
        get => hintTitle;
        set => Set(ref hintTitle, value);
    }

    public string HintData
    {
        get => hintData;
        set => Set(ref hintData, value);
    }

    public bool HintViewVisible
    {
        get => hintViewVisible;
        set => Set(ref hintViewVisible, value);
    }

    public bool ShowBlurredBackground
    {
        get => showBlurredBackground;
        set => Set(ref showBlurredBackground, value);
    }

    public ICommand HintDone => new Command(() =>
    {
        HintViewVisible = false;
        // The null value skips the pop-up code in the setter, and the cleared selection lets the
        // same row be picked again.
        SelectedRow = null;
    });
}
