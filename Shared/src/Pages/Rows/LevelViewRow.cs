/*
 * A MAUI list cell whose content comes from XAML compiled at build time.
 */
namespace Shared.Pages.Rows
{

    [Microsoft.Maui.Controls.Xaml.XamlCompilation(Microsoft.Maui.Controls.Xaml.XamlCompilationOptions.Compile)]
    public partial class LevelViewRow : Microsoft.Maui.Controls.ViewCell
    {
        public LevelViewRow()
        {
            // Builds the cell's XAML-defined content; named elements stay null until this runs.
            InitializeComponent();
        }
    }
}
