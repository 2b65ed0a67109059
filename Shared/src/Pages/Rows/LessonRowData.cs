/*
 * Wraps one lesson entry g for the lesson select list. Most display properties read straight
 * through to g's fields and raise no notices when g changes. StatusChanged must therefore be
 * called after g's status, status color or circle color changes.
 */
using System.Windows.Input;
using GalaSoft.MvvmLight;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Shared.Model.SqlEntities;

namespace Shared.Pages.Rows;

public class LessonRowData : ViewModelBase
{
    private readonly LessonSelectPageViewModel parentViewModel;

    public G g;

    public LessonRowData(LessonSelectPageViewModel parentViewModel, G g)
    {
        this.parentViewModel = parentViewModel;
        this.g = g;

        // Chosen once from the color scheme when the row is built; a later scheme change does not
        // update rows that already exist.
        TitleTextColor = Global.ColorScheme == ColorSchemes.Dark ? Theme.PrimaryTextColor100_Dark : Theme.PrimaryTextColor100_Light;
    }

    public bool Locked { get; set; }

    /// <summary>
    /// Rows whose sortOrder is zero or less are hidden, and ButtonHit ignores them as well.
    /// </summary>
    public bool IsVisible => g.sortOrder > 0;

    public string IconChar => g.iconChar;

    public string Title => g.title;

    public string DetailTitle => g.detailTitle;

    public string Status => g.status;

    /// <summary>
    /// Null colors fall back: a missing status color gives transparent, and a missing circle color
    /// gives gray.
    /// </summary>
    public Color StatusColor => g.statusColor ?? Colors.Transparent;

    public Color CircleColor => g.circleColor ?? Colors.Gray;

    public Color CircleTextColor => Theme.LightFlatGrey;

    public string CircleFontFamily => Global.IsKanji ? Global.KanjiFont : Global.KanaFont;

    public Color TitleTextColor { get; }

    public void StatusChanged()
    {
        RaisePropertyChanged(nameof(Status));
        RaisePropertyChanged(nameof(StatusColor));
        RaisePropertyChanged(nameof(CircleColor));
    }

    public ICommand ButtonHit => new Command(() =>
    {
        if (parentViewModel != null && g.sortOrder > 0)
        {
            parentViewModel.RowSelected(this);
        }
    });
}
