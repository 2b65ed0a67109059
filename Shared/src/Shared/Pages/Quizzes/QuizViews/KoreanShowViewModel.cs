/*
 * Presents one word entry for memorising: its J and ENG text, with an optional SUBTYPE note, and
 * plays its audio on request or automatically. During playback the OK button is disabled, and the
 * global player's audioFinished event turns it back on. Pressing OK reports the question as
 * answered correctly to the question-view delegate. Both event subscriptions made in the
 * constructor are removed when OK is pressed or the quiz signals it is closing.
 */
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Shared.Model;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using SqlEntities = Shared.Model.SqlEntities;

namespace Shared.Pages.Quizzes.QuizViews
{
	public class KoreanShowViewModel : QuizViewModelBase
	{
		/// <summary>
		/// Word entry being shown; it supplies the text, the SUBTYPE note and the audio passed to
		/// Global.Play.
		/// </summary>
		SqlEntities.W w;
		IQuestionViewDelegate questionViewDelegate;

		public KoreanShowViewModel(IQuestionViewDelegate questionViewDelegate, SqlEntities.W w)
		{
            
            this.questionViewDelegate = questionViewDelegate;
            this.w = w;

            // The global player holds this handler until UnsubscribeEvents removes it, so each
            // exit path must call that method.
            Global.AudioPlayer.audioFinished += AudioFinished;

			this.questionViewDelegate.QuizWillClose += QuestionViewDelegate_QuizWillClose;

			questionViewDelegate.SetInstructionText("Memorize this word...");


            // J and E raise property changes that bound controls observe, so they are assigned on
            // the main thread.
            MainThread.BeginInvokeOnMainThread(() =>
            {
                J = this.w.J;
                E = this.w.ENG;
            });

      
            // Auto-play waits 300 ms and runs only when AUDIOSPEED is above zero; a value of 0
            // leaves playback to the Play button.
            Task.Run(async () =>
            {
                await Task.Delay(300);
                if (DB.GetSettings().AUDIOSPEED > 0)
                {
                    this.Play();
                }
            });
        }

        public Color AffirmativeButtonColor => Theme.AffirmativeButtonColor;

        public Color ButtonBackgroundColor => Theme.ButtonBackgroundColor;

        string j;
        public string J
        {
            get { return j; }
            set { Set(ref j, value); }
        }

        string e;
        public string E
        {
            get { return e; }
            set { Set(ref e, value); }
        }


        public string SpecialNote { get { if (!string.IsNullOrEmpty(w.SUBTYPE)) return w.SUBTYPE; return string.Empty; } }

        public bool IsSpecialNoteVisible { get { return !string.IsNullOrEmpty(w.SUBTYPE); } }

        /// <summary>
        /// Each read builds a new Command; it unsubscribes first and always reports true, so this
        /// view cannot be answered wrongly.
        /// </summary>
        public ICommand OkButtonHit => new Command(() =>
        {
            UnsubscribeEvents();
            this.questionViewDelegate.QuestionAnswered(true);
        });

        bool okButtonEnabled = true;
        public bool OKButtonEnabled
        {
            get { return okButtonEnabled; }
            set { Set(ref okButtonEnabled, value); }
        }

        double playAndOkButtonOpacity = 1;
        public double PlayAndOkButtonOpacity
        {
            get { return playAndOkButtonOpacity; }
            set { Set(ref playAndOkButtonOpacity, value); }
        }
        


        public ICommand PlayButtonHit => new Command(() =>
        {
           this.Play();
        });


        /// <summary>
        /// OK stays disabled until AudioFinished fires; the dimming to 0.5 opacity happens only on
        /// iOS.
        /// </summary>
        void Play()
        {
            this.OKButtonEnabled = false;

            if(Global.IsIOS)
            this.PlayAndOkButtonOpacity = 0.5;

            Global.Play(w);
        }

        void AudioFinished(object sender, EventArgs args)
        {
            this.OKButtonEnabled = true;

            if(Global.IsIOS)
            this.PlayAndOkButtonOpacity = 1;
        }       

        /// <summary>
        /// Reached from both OK and QuizWillClose; removing a handler that is already gone has no
        /// effect on a C# event.
        /// </summary>
        void UnsubscribeEvents()
        {
            Global.AudioPlayer.audioFinished -= AudioFinished;
            this.questionViewDelegate.QuizWillClose -= QuestionViewDelegate_QuizWillClose;
        }

        void QuestionViewDelegate_QuizWillClose(object sender, EventArgs args)
        {
            UnsubscribeEvents();
        }
    }
}
