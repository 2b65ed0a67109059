/*
 * Shows one kanji's details: the constructor hides the navigation bar and passes the JLPT level,
 * character and this page's Navigation to a view model used as binding context.
 */
using Shared.Controls;

namespace Shared.Pages.AppSpecific.Kanji;

public partial class KanjiDetailsPage : ContentPage
{
    public KanjiDetailsPage(int jlptLevel, string kanjiChar)
	{
		InitializeComponent();
        NavigationPage.SetHasNavigationBar(this, false);
        BindingContext = new KanjiDetailsViewModel(Navigation, jlptLevel, kanjiChar);
	}
}
