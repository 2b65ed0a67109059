/*
 * Forwards the Completed events of the view's entries to the matching methods on its bound
 * KanjiUnlockedWordRowData.
 */
using Shared.Pages.AppSpecific.Kanji.KanjiData;

namespace Shared.Pages.AppSpecific.Kanji;

public partial class KanjiUnlockedWordView
{
    public KanjiUnlockedWordView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// BindingContext must already be a KanjiUnlockedWordRowData when the entry completes;
    /// otherwise the cast or call throws.
    /// </summary>
    private void DefinitionEntry_OnCompleted(object? sender, EventArgs e)
    {
        ((KanjiUnlockedWordRowData)BindingContext).DefinitionTextCompleted();
    }

    private void SpecialTypeEntry_OnCompleted(object? sender, EventArgs e)
    {
        ((KanjiUnlockedWordRowData)BindingContext).SpecialTypeTextCompleted();
    }
}
