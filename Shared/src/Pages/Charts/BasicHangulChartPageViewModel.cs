/*
 * Backs the basic Hangul chart page; it holds only a bindable title, set by the constructor.
 */
namespace Shared.Pages.Charts;

public class BasicHangulChartPageViewModel : ViewModel
{
    private string title;

    public BasicHangulChartPageViewModel(INavigation navigation, string title) : base(navigation)
    {
        Title = title;
    }

    public string Title
    {
        get => title;
        set => Set(ref title, value);
    }
}
