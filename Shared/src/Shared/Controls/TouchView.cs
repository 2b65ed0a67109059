/*
 * Image control that passes a touch-down point to the kanji relation fixer view model's
 * RelViewTapped, and always reports the touch as handled by returning true.
 */
using Microsoft.Maui.Controls;
using Shared.Pages.AppSpecific.Kanji;
using Shared.Helpers;

namespace Shared.Controls
{
    public class TouchView : Image
    {
        private KanjiRelFixerViewModel kanjiRelFixerViewModel;

        public TouchView(KanjiRelFixerViewModel kanjiRelFixerViewModel)
        {
            this.kanjiRelFixerViewModel = kanjiRelFixerViewModel;
        }

        public bool CheckTouchDown(Cord cord)
        {
            kanjiRelFixerViewModel.RelViewTapped(cord);
            return true;
        }

    }
}
