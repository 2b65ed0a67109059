/*
 * Runs one stroke-drawing quiz question for the kana item held in k. It exposes bindable
 * properties for the drawing view's coordinates, the faint hint character, the dots and a single
 * shared OK/hint button. The constructor sets the hint opacity and button mode from the hint
 * visibility, may play audio, and sets the instruction text through the question delegate. The
 * button has three roles, chosen by isOkButtonShowingHint and hintButtonShowsGramHint: it opens a
 * grammar hint in the cram model, reveals the stroke hint, or reports the answer. The audio
 * player's finished event re-enables the button after playback, and that subscription is removed
 * when the answer is reported.
 */
using Shared.Model;
using System;
using Shared.Model.SqlEntities;
using System.Windows.Input;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.ApplicationModel;

namespace Shared.Pages.Quizzes.QuizViews
{
	public class KanaDrawViewModel : QuizViewModelBase
	{
        /// <summary>
        /// Hint-character opacities for the Partial and AlmostHidden levels; PARTIAL_HINT_OPACITY
        /// is also applied when the learner asks for the stroke hint.
        /// </summary>
        const double PARTIAL_HINT_OPACITY = 0.1;
        const double ALMOST_HINT_OPACITY = 0.03;
        bool isPlayButtonVisible = true;

        K k;
        /// <summary>
        /// True while the shared button is in "Show Hint" mode; only ShowHintButton sets it, and
        /// ShowOKButton and HideOKOrHintButton clear it.
        /// </summary>
        bool isOkButtonShowingHint = false;

        IQuestionViewDelegate questionViewDelegate;
        KanaCramQuizModel kanaCramQuizModel;
        /// <summary>
        /// When true, pressing the button in hint mode opens the cram model's hint for k.HINTID
        /// instead of revealing strokes; only the Show visibility sets it, and only when k.HINTID
        /// &gt; 0.
        /// </summary>
        bool hintButtonShowsGramHint = false;

        int firstLessonStrokeReminderCount = 0;

        public KanaDrawViewModel(IQuestionViewDelegate questionViewDelegate, K k, KanaCramQuizModel kanaCramQuizModel, HintVisibility hintVisibility, bool cramming, bool showingHint)
		{
            Cords = k.CORDS;
            Rels = k.RELS;
            HintChar = k.J;

            EnglishText = ShowDuplicateEnglishHintIfNeeded (k, cramming: cramming);

            this.kanaCramQuizModel = kanaCramQuizModel;

            // The hint font is chosen by language, then platform; the Android values put a font
            // file name before the '#'. Any other platform gets an empty name.
            HintFontFamily = 
                Global.IsKorean && Global.IsIOS ? "NanumGothic" :
                Global.IsKorean && Global.IsAndroid ? "NanumGothic-Regular.ttf#NanumGothic" :
                Global.IsIOS ? "UDDigiKyokashoN-R" :
                Global.IsAndroid ? "UDDigiKyokashoN-R.ttf#UD Digi Kyokasho N-R" : "";


            this.k = k;
            this.questionViewDelegate = questionViewDelegate;

            hintButtonShowsGramHint = false;
            // A stronger hint means a higher opacity: Show uses 0.3 with dots, Partial 0.1,
            // AlmostHidden 0.03 and Hidden 0. Each of the last three also shows the hint button.
            switch (hintVisibility)
            {
                case HintVisibility.Show:
                    HintOpacity = 0.3;
                    // With no hint id the button is hidden here, and only DrawViewDone brings it
                    // back, as OK.
                    if (k.HINTID > 0) { hintButtonShowsGramHint = true; ShowHintButton(); }
                    else { HideOKOrHintButton(); }
                    DotsVisible = true;
                    break;

                case HintVisibility.Partial:
                    HintOpacity = PARTIAL_HINT_OPACITY;
                    ShowHintButton();
                    dotsVisible = false;

                    break;

                case HintVisibility.AlmostHidden:
                    HintOpacity = ALMOST_HINT_OPACITY;
                    ShowHintButton();
                    dotsVisible = false;
                    break;

                case HintVisibility.Hidden:
                    HintOpacity = 0;
                    ShowHintButton();
                    dotsVisible = false;
                    break;

                default:
                    break;
            }

            // Audio plays on entry only when the hint is not already showing and the audio speed
            // setting is positive.
            if (showingHint == false && DB.GetSettings().AUDIOSPEED > 0 )
            {
                Global.Play(k);
            }

            // For example, a non-cram item with ISHIRA 0 gives "Write this <Katakana>
            // character...", while cramming, Korean mode or ISHIRA 1 gives "Write this
            // character...".
            string strokes = (cramming || Global.IsKorean) ? "" : (k.ISHIRA == 1 ? "" : "<Katakana> ");
            this.questionViewDelegate.SetInstructionText($"Write this {strokes}character...");

            // The handler is attached after the first Play call; the button is enabled directly
            // just below, so it does not wait for that first playback to end.
            Global.AudioPlayer.audioFinished += AudioFinished;

            MakeOkButtonVisibleAndEnabled() ;

            }

        /// <summary>
        /// When cramming, k.E is returned unchanged. Otherwise the hiragana and katakana forms map
        /// to the same labels, and any other character falls back to k.E.
        /// </summary>
        static string ShowDuplicateEnglishHintIfNeeded(K k, bool cramming)
        {
            // Add a hint to ji, zu, ji, zu, to indicate that both readings are possible.
            if (cramming == true) { return k.E; }

            if (k.J == "じ") { return "ji (shi)";}
            if (k.J == "ぢ") { return "ji (chi)"; }
            if (k.J == "ず") { return "zu (su)"; }
            if (k.J == "づ") { return "zu (tsu)"; }

            if (k.J == "ジ") { return "ji (shi)"; }
            if (k.J == "ヂ") { return "ji (chi)"; }
            if (k.J == "ズ") { return "zu (su)"; }
            if (k.J == "ヅ") { return "zu (tsu)"; }


            return k.E;
        }



        /// <summary>
        /// Called when drawing finishes. It turns the button into OK only when no incorrect stroke
        /// message is set, so a wrong drawing leaves the button in its current mode.
        /// </summary>
        public ICommand DrawViewDone => new Command(async () => 
        {
            if (String.IsNullOrEmpty(IncorrectStrokeMessage))
            {
                ShowOKButton();
            }
            
        });



        public ICommand DrawViewHideHint => new Command(async () => 
        {
            HideOKOrHintButton();
        });

		/// <summary>
		/// Dims and disables the button until AudioFinished fires at the end of this playback.
		/// </summary>
		public ICommand PlayButtonHit => new Command( () =>
		{
            OKButtonEnabled = false;
            PlayAndOkButtonOpacity = 0.5;
            Global.Play(k);
        });

        public ICommand OkButtonHit => new Command( () =>
        {
            // The work is queued onto the main thread, where the bound properties change and the
            // delegate is called.
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                // This branch leaves the button in hint mode, so repeated presses keep opening the
                // grammar hint.
                if (kanaCramQuizModel != null && hintButtonShowsGramHint == true && isOkButtonShowingHint == true)
                {
                    kanaCramQuizModel.ShowHint(k.HINTID, false);
                }
                else if (isOkButtonShowingHint == true)
                {
                    // Asking for the stroke hint counts the answer as not correct first time, then
                    // shows the dots at partial opacity.
                    CorrectFirstTime = false;

                    DotsVisible = true; HintOpacity = PARTIAL_HINT_OPACITY;

                    HideOKOrHintButton();
                }
                else
                {
                    // Unsubscribing before reporting stops a later end of audio from re-enabling
                    // the button of a question that is already answered.
                    Global.AudioPlayer.audioFinished -= AudioFinished;
                    questionViewDelegate.QuestionAnswered(CorrectFirstTime);
                }
            });
       });

        protected void AudioFinished(object sender, EventArgs args)
        {
            MakeOkButtonVisibleAndEnabled();
        }

        void MakeOkButtonVisibleAndEnabled()
        {
            OKButtonEnabled = true;
            PlayAndOkButtonOpacity = 1;
        }

        void ShowOKButton()
        {
            OKButtonColor = Theme.AffirmativeButtonColor;
            OKButtonText = "OK";
            IsOkButtonVisible = true;
            isOkButtonShowingHint = false;
        }

        void ShowHintButton()
        {
            OKButtonColor = Theme.CautionButtonColor;
            OKButtonText = "Show Hint";
            IsOkButtonVisible = true;
            isOkButtonShowingHint = true;
        }

        void HideOKOrHintButton()
        {
            OKButtonText = "";
            IsOkButtonVisible = false;
            isOkButtonShowingHint = false;
        }

        string englishText;
        public string EnglishText
        {
            get { return englishText; }
            set { Set(ref englishText, value); }
        }

        string incorrectStrokeMessage;
        public string IncorrectStrokeMessage
        {
            get => incorrectStrokeMessage;
            // Each new message is also written to the console before it is stored.
            set { Console.WriteLine("stroke message: " + value); Set(ref incorrectStrokeMessage, value); }
        }

        bool okButtonEnabled;
        public bool OKButtonEnabled { get=> okButtonEnabled;
            set { Set(ref okButtonEnabled, value); }
        }


        double playAndOkButtonOpacity;
        public double PlayAndOkButtonOpacity { get=> playAndOkButtonOpacity;
            set { Set(ref playAndOkButtonOpacity, value); }
        }

        string cords;
        public string Cords { get => cords;
            set { Set(ref cords, value); }
        }

        string rels;
        public string Rels { get=> rels;
            set { Set(ref rels, value); }
        }
        string hintChar;
        public string HintChar { get=>hintChar;
            set { Set(ref hintChar, value); }
        }

        string hintFontFamily;
        public string HintFontFamily
        {
            get => hintFontFamily;
            set { Set(ref hintFontFamily, value); }
        }

        double hintOpacity;
        public double HintOpacity { get=>hintOpacity;
            set { Set(ref hintOpacity, value); }
        }

        bool dotsVisible;
        public bool DotsVisible { get=>dotsVisible; 
            set { Set(ref dotsVisible, value);}
        }

        public bool IsPlayButtonVisible { get=>isPlayButtonVisible; 
            set { Set(ref isPlayButtonVisible, value); }
        }

        string okButtonText;
        public string OKButtonText { get=> okButtonText;
            set { Set(ref okButtonText, value); }
        }

        Color okButtonColor;
        public Color OKButtonColor { get=>okButtonColor;
            set { Set(ref okButtonColor, value); }
        }

        bool isOkButtonVisible;
        public bool IsOkButtonVisible { get=>isOkButtonVisible;
            set { Set(ref isOkButtonVisible, value); }
        }

        /// <summary>
        /// Passed to the delegate when the final branch of OkButtonHit runs; the stroke-hint branch
        /// sets it to false.
        /// </summary>
        bool correctFirstTime;
        public bool CorrectFirstTime { get=> correctFirstTime;
            set { Set(ref correctFirstTime, value); }
        }
        }
}
