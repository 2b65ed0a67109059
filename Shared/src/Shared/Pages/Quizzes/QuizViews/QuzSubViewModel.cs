/*
 * Keeps a binding to Global.KanjiFont current. The constructor subscribes to Global.FontChanged,
 * and each font change triggers StatusChanged. StatusChanged raises KanjiFont on the main thread,
 * so bound controls re-read the getter with the new value.
 */
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Graphics;
using System;
using System.ComponentModel;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;

namespace Shared.Pages.Quizzes.QuizViews
{
    public class QuizSubViewModel : ViewModelBase, INotifyPropertyChanged
	{
        public QuizSubViewModel()
		{
            Global.FontChanged += App_FontChanged;
        }

        public string KanjiFont => Global.KanjiFont;

        public Color PlayButtonColor => Theme.PlayButtonColor;

        #region App_FontChanged

        void App_FontChanged(object sender, EventArgs e)
        {
            this.StatusChanged();
        }

        #endregion



        /// <summary>
        /// Public, so callers can force the kanji font binding to refresh without a font change.
        /// </summary>
        public void StatusChanged()
        {
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                this.RaisePropertyChanged("KanjiFont");
            });
        }
    }
}
