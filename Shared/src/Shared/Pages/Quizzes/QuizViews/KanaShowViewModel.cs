/*
 * Displays the J and E text of one K record for memorizing, with a pronunciation guide only when
 * the record has one, and lets the user confirm with OK. The constructor subscribes to the global
 * audio player and to the quiz-closing event, sets the instruction text and fills the bound
 * properties on the main thread. Playback disables OK until the player reports it has finished. OK
 * removes both subscriptions and reports the question as answered correctly.
 */
using Shared;
using Shared.Model;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using System;
using System.Windows.Input;
using Microsoft.Maui.ApplicationModel;
using SqlEntities = Shared.Model.SqlEntities;

namespace Shared.Pages.Quizzes.QuizViews
{
    public class KanaShowViewModel : QuizViewModelBase
    {
        SqlEntities.K k;
        IQuestionViewDelegate questionViewDelegate;

        public KanaShowViewModel(IQuestionViewDelegate questionViewDelegate, SqlEntities.K k)
        {
            this.questionViewDelegate = questionViewDelegate;
            this.k = k;
            // Both subscriptions are removed only through UnsubscribeEvents, so the global player
            // otherwise keeps calling this instance after the view is gone.
            Global.AudioPlayer.audioFinished += AudioFinished;
            this.questionViewDelegate.QuizWillClose += QuestionViewDelegate_QuizWillClose;
            questionViewDelegate.SetInstructionText("Memorize this character...");

            // The properties are set later on the main thread, so right after construction J and E
            // are still null and both visibility flags are false. Exactly one of the two flags is
            // then set to true.
            MainThread.BeginInvokeOnMainThread(() =>
            {
                J = this.k.J;

                if (!String.IsNullOrEmpty(this.k.PRONUNGUIDE))
                {
                    E = this.k.E;
                    PronunGuide = this.k.PRONUNGUIDE;
                    IsPronunGuideVisible = true;
                }
                else
                {
                    E = this.k.E;
                    IsPronunGuideNotVisible = true;
                }
            });

            // Audio plays on its own only when the speed setting is above zero and HINTID is below
            // 1. For example, HINTID 0 plays and HINTID 2 does not; the return only ends the
            // constructor.
            if (DB.GetSettings().AUDIOSPEED > 0)
            {
                if (k.HINTID >= 1)
                {
                    return;
                }
                else
                {
                    Play();
                }
            }
        }

        public Color AffirmativeButtonColor { get { return Theme.AffirmativeButtonColor; } }

        string j;
        public string J { get { return j; } set { Set(ref j, value); } }

        string e;
        public string E { get { return e; } set { Set(ref e, value); } }

        string pronunGuide;
        public string PronunGuide { get { return pronunGuide; } set { Set(ref pronunGuide, value); } }

        bool isPronunGuideVisible;
        public bool IsPronunGuideVisible { get { return isPronunGuideVisible; } set { Set(ref isPronunGuideVisible, value); } }

        bool isPronunGuideNotVisible;
        public bool IsPronunGuideNotVisible { get { return isPronunGuideNotVisible; } set { Set(ref isPronunGuideNotVisible, value); } }

        public ICommand OkButtonHit
        {
            get
            {
                // Each read of the property builds a new Command.
                return new Command(() =>
                {
                    UnsubscribeEvents();
                    questionViewDelegate.QuestionAnswered(true);
                });
            }
        }

        bool okButtonEnabled = true;
        public bool OKButtonEnabled { get { return okButtonEnabled; } set { Set(ref okButtonEnabled, value); } }

        double playAndOkButtonOpacity = 1;
        public double PlayAndOkButtonOpacity { get { return playAndOkButtonOpacity; } set { Set(ref playAndOkButtonOpacity, value); } }

        public ICommand PlayButtonHit
        {
            get
            {
                return new Command(() =>
                {
                    Play();
                });
            }
        }

        void Play()
        {
            // OK stays disabled until AudioFinished runs. The dimming applies only on iOS.
            OKButtonEnabled = false;
            if (Global.IsIOS)
            {
                PlayAndOkButtonOpacity = 0.5;
            }

            Global.Play(k);
        }

        /// <summary>
        /// The sender is not checked, so any audioFinished event from the global player enables OK
        /// again.
        /// </summary>
        void AudioFinished(object sender, EventArgs args) 
        {
            OKButtonEnabled = true;

            if (Global.IsIOS)
            {
                PlayAndOkButtonOpacity = 1;
            }
        }

        /// <summary>
        /// Called from both OK and quiz close. Removing a handler that is no longer attached has no
        /// effect, so calling this twice is harmless.
        /// </summary>
        void UnsubscribeEvents()
        {
            Global.AudioPlayer.audioFinished -= AudioFinished;
            questionViewDelegate.QuizWillClose -= QuestionViewDelegate_QuizWillClose;
        }

        void QuestionViewDelegate_QuizWillClose(object sender, EventArgs args)
        {
            UnsubscribeEvents();
        }
    }
}
