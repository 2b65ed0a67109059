/*
 * Base for quiz view models. It exposes font names and the button colour, which are read from
 * Global and Theme on every access, so raising a property change is enough for bindings to pick up
 * a new value.
 */
using System;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Microsoft.Maui.Graphics;

namespace Shared.Pages.Quizzes.QuizViews
{
	public class QuizViewModelBase : ViewModelBase
	{
		public QuizViewModelBase() { }

        public string KanjiFont => Global.KanjiFont;

        public string KanaFont => Global.KanaFont;

        public string EnglishFont => Global.EnglishFont;

        public Color ButtonBackgroundColor => Theme.ButtonBackgroundColor;

        /// <summary>
        /// Only the kanji and kana fonts are re-announced; EnglishFont is not.
        /// </summary>
        void App_FontChanged(object sender, EventArgs e)
        {
            this.RaisePropertyChanged("KanjiFont");
            this.RaisePropertyChanged("KanaFont");
        }
    }
}
