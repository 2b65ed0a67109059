/*
 * Code-behind for a compiled XAML row view that adds no behaviour beyond loading its markup.
 */
using System.Runtime.CompilerServices;
using SQLite;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Controls.Shapes;
using System.Security.Cryptography;
using Shared.Controls;

namespace Shared.Pages.Rows;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class KanjiReadingRow : ContentView
{
	public KanjiReadingRow()
    {
		// Builds the visual tree declared in the paired XAML file.
		InitializeComponent();
	}

}
