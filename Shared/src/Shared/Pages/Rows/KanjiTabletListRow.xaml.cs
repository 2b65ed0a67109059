/*
 * A list row cell whose layout comes from compiled XAML.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;

namespace Shared.Pages.Rows;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class KanjiTabletListRow : ViewCell
{
	public KanjiTabletListRow()
	{
		// Builds the XAML-declared content; without it the cell shows nothing.
		InitializeComponent();
	}
}
