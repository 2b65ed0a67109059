/*
 * A list cell for one Hint, showing its Title with every "#" turned into an apostrophe, and its
 * Lesson as text.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Shared.Model.SqlEntities;

namespace Shared.Pages.Rows;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class HintsListRow : ViewCell
{
    public Hint hint;

    public HintsListRow()
    {
        InitializeComponent();
    }

    public HintsListRow(Hint hint)
    {
        this.hint = hint;
    }

    public string Title => hint?.Title?.Replace("#", "'");

    public string Lesson => hint?.Lesson.ToString();
}
