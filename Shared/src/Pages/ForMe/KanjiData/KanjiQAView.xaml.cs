/*
 * Shows the kanji Q&A page for one kanji and JLPT level, through KanjiQAViewViewModel.
 */
namespace Shared.Pages.ForMe.KanjiData;

public partial class KanjiQAView : ContentPage
{
    public KanjiQAView(int jlptLevel, string kj)
    {
        InitializeComponent();
        BindingContext = new KanjiQAViewViewModel(Navigation, jlptLevel, kj);
    }
}
