/*
 * Holds only the chart page's title, set once from the constructor argument and exposed as a
 * bindable property.
 */
namespace Shared.Pages.Charts;

public class DoubleHangulChartPageViewModel : ViewModel
{
    private string title;

    public DoubleHangulChartPageViewModel(INavigation navigation, string title) : base(navigation)
    {
        Title = title;
    }

    public string Title
    {
        get => title;
        set => Set(ref title, value);
    }
}
