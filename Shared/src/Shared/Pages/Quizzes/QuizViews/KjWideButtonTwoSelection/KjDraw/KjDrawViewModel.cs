/*
 * Runs a kanji quiz question in two stages on top of the four-button base. In the optional first
 * stage the user picks the matching option from four wide buttons; in the second stage either a
 * stroke-drawing view or a character picker is shown, depending on DrawMode. The base constructor
 * calls SetUIForMode and LoadOptionsFireAndForget before this class's constructor body runs. As a
 * result, stage layout and option loading start first, and the hint settings are applied
 * afterwards. One shared button serves as both "Show Hint" and "OK", and isOkButtonShowingHint
 * decides which of the two OkButtonHit performs. Only the OK path reports the result to
 * questionViewDelegate.
 */
using GalaSoft.MvvmLight;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Shared.Helpers;
using Shared.Model;
using Shared.Model.SqlEntities;
using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Shared.Pages.Quizzes.QuizViews
{
    public class KjDrawViewModel : KjWideButtonTwoSelectionViewModel
    {
        /// <summary>
        /// The Partial hint level and the Show Hint tap both use this opacity, so they fade the
        /// hint to the same level.
        /// </summary>
        private const string partialHintOpacity = "0.1";

        bool isWideButtonModeVisible = false;
        bool isDrawModeVisible = false;
        bool isMultiModeVisible = false;
        bool isPlayButtonVisible = false;
        bool isOkButtonVisible = false;
        bool dotsVisible = false;
        /// <summary>
        /// correctFirstTime starts false and is cleared again when the hint is revealed.
        /// firstQuestionAnsweredCorrectly starts true and is cleared by any wrong wide-button pick.
        /// OkButtonHit reports a correct answer only when both are true.
        /// </summary>
        bool correctFirstTime = false;
        bool firstQuestionAnsweredCorrectly = true;
        bool okButtonEnabled;
        bool isMultiPickerEnabled;
        string cords;
        string rels;
        string hintOpacity;
        string incorrectStrokeMessage;
        string hintChar;
        string okButtonText;
        string multiPickerCorrectString;
        string multiPickerTrickies;
        double playAndOkButtonOpacity;
        Color okButtonColor;
        /// <summary>
        /// When true, the shared button reads "Show Hint", and tapping it reveals the hint instead
        /// of answering.
        /// </summary>
        bool isOkButtonShowingHint;
        string specialType = string.Empty;

        string LastDrawingIssue;
        bool reportIssueVisible = false;
        bool isIOSOKButtonVisible;


        /// <summary>
        /// Maps progress to a hint level through GetHintVisibilityForProgress (for example, 3 gives
        /// Partial) and then delegates to the other constructor.
        /// </summary>
        public KjDrawViewModel(IQuestionViewDelegate questionViewDelegate, W w, QuizMode mode, int progress, bool cramming) : 
            this(questionViewDelegate, w, mode, GetHintVisibilityForProgress(progress), cramming)
        {
        }

        /// <summary>
        /// By the time this body runs, the base constructor has already called SetUIForMode, so the
        /// properties set below were still unset during that first layout.
        /// </summary>
        public KjDrawViewModel(IQuestionViewDelegate questionViewDelegate, W w, QuizMode mode, HintVisibility hintVisibility, bool cramming) : base(questionViewDelegate, w, mode, cramming)
        {
            Cords = w.CORDS;
            Rels = w.RELS;
            SpecialType = w.SUBTYPE;
            HintChar = KanaHelper.StringWithoutKanas(w.KJ);
            // Blocks the constructor until Trickies.KjChars returns the picker characters.
            SetMultiPickerData();

            //Hints
            if (DrawMode)
            {
                // Hints apply only in draw mode. Show gives a 0.25 hint with dots and no hint
                // button. Partial and Hidden give a faint or invisible hint plus a Show Hint
                // button. AlmostHidden changes nothing, so HintOpacity stays unset.
                switch (hintVisibility)
                {
                    case HintVisibility.AlmostHidden:
                        break;
                    case HintVisibility.Show:
                        {
                            HintOpacity = "0.25";
                            HideOKOrHintButton();
                            dotsVisible = true;
                        }
                        break;
                    case HintVisibility.Partial:
                        {
                            HintOpacity = partialHintOpacity;
                            ShowHintButton();
                            dotsVisible = false;
                        }
                        break;
                    case HintVisibility.Hidden://4 and up
                        {
                            HintOpacity = "0.0";
                            ShowHintButton();
                            dotsVisible = false;
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// Picks the drawing view or the picker again, because DrawMode reads the current settings
        /// on every access. Nothing is switched while the OK button or the first-stage buttons are
        /// showing.
        /// </summary>
        void DB_SettingsChanged(object sender, EventArgs e)
        {
            if (!isOkButtonVisible && !IsWideButtonModeVisible)
            {
                MakeDrawOrMultiVisible();
            }
        }

        /// <summary>
        /// Runs from the base constructor and again from ButtonHit after a correct pick;
        /// firstSelection decides which stage gets laid out.
        /// </summary>
        protected override void SetUIForMode(QuizMode mode)
        {
            // These two modes skip the four-button stage and go straight to drawing or the picker.
            if (mode == QuizMode.EAndKToDraw || mode == QuizMode.EAndKToMulti)
                firstSelection = false;

            IsWideButtonModeVisible = firstSelection;
            IsDrawModeVisible = false;
            IsMultiModeVisible = false;
            TopLabelText = w.ENG;
            // Replaces the kanji in w.KJ with its matching slice of w.KShow and colours that
            // slice. Example: w.KJ has 4 characters (one kana, the kanji, then two kana) and
            // w.KShow has 6. missingStart is 1, afterMissing is the last 2 characters, and
            // showMissing is KShow.Substring(1, 6 - 1 - 2), which is the middle 3. This relies on
            // the kanji being a single character and on KShow having the same kana around it.
            if (DrawMode && w.KJ.Length > 1 &&  KanaHelper.IsSingleKjWord(w.KJ))
            {
                string missing = KanaHelper.StringWithoutKanas(w.KJ);
                int missingStart = w.KJ.IndexOf(missing);
                string beforeMissing = w.KJ.Substring(0, missingStart);
                string afterMissing = w.KJ.Substring(missingStart + 1);

                string showMissing = w.KShow.Substring(missingStart, w.KShow.Length - (beforeMissing.Length) - (afterMissing.Length));

                FormattedString fs = new FormattedString();
                fs.Spans.Add(new Span { Text = beforeMissing, FontFamily = Global.KanaFont });
                fs.Spans.Add(new Span { Text = showMissing, TextColor = Theme.PlayButtonColor, FontFamily = Global.KanaFont});
                fs.Spans.Add(new Span { Text = afterMissing, FontFamily = Global.KanaFont});
                BottomLabelText = fs;
            }
            else
            {
                FormattedString fs = new FormattedString();
                fs.Spans.Add(new Span { Text = w.KShow, FontFamily = Global.KanaFont });
                BottomLabelText = fs;
            }

            if (firstSelection)
            {
                questionViewDelegate.SetInstructionText("Which of these is...");
                IsBottomLabelVisible = false;
                FontFamily = Global.KanaFont;
            }
            else
            {
                // With audio on, the OK button stays as it is until AudioFinished fires after
                // playback. With an audio speed of 0, the OK button is enabled at once.
                if (DB.GetSettings().AUDIOSPEED > 0)
                {
                    Global.AudioPlayer.Play(w.AUDIOFILE, DB.GetSettings().VOICEGENDER, w.KShow);
                }
                else
                {
                    MakeOKButtonVisibleAndEnabled();
                }
                IsBottomLabelVisible = true;
                FontFamily = Global.KanaFont;
                MakeDrawOrMultiVisible();
            }
        }

        /// <summary>
        /// Shows exactly one of the drawing view or the picker with its matching instruction, and
        /// enables the picker whenever the picker is shown.
        /// </summary>
        void MakeDrawOrMultiVisible()
        {
            string instructionText = DrawMode ? "Write this word..." : "Select the kanji...";

            questionViewDelegate.SetInstructionText(instructionText);
            IsDrawModeVisible = DrawMode;
            IsMultiModeVisible = !DrawMode;
            if (IsMultiModeVisible)
                IsMultiPickerEnabled = true;
        }

        /// <summary>
        /// Loads the four options off the UI thread. Until this finishes, correctButtonNum keeps
        /// the base value of 4, which matches no button, and the button opacities stay at their
        /// default of 0. OptionTexts needs at least four entries.
        /// </summary>
        protected override void LoadOptionsFireAndForget()
        {
            Task.Run(async () =>
            {
                TrickyData trickyData = await Trickies.KanaWords(w, cramming, false).ConfigureAwait(false);
                correctButtonNum = trickyData.CorrectNum;

                Button0FormattedTextKana = FormattedStringHelper.GetFormattedString(trickyData.OptionTexts[0], Global.EnglishFont, 5, Colors.White);
                Button1FormattedTextKana = FormattedStringHelper.GetFormattedString(trickyData.OptionTexts[1], Global.EnglishFont, 5, Colors.White);
                Button2FormattedTextKana = FormattedStringHelper.GetFormattedString(trickyData.OptionTexts[2], Global.EnglishFont, 5, Colors.White);
                Button3FormattedTextKana = FormattedStringHelper.GetFormattedString(trickyData.OptionTexts[3], Global.EnglishFont, 5, Colors.White);

                Button0Opacity = 1;
                Button1Opacity = 1;
                Button2Opacity = 1;
                Button3Opacity = 1;
            });
        }

        public int KanaButtonMaxHeight => Global.IsIOS ? -1 : 2000;

        /// <summary>
        /// Recomputed on every read. Drawing requires WRITING == 1, a single-kanji w.KJ,
        /// FIRSTSINGLEKJ == 1, and non-empty CORDS and RELS; if any of these fails, the picker is
        /// used.
        /// </summary>
        bool DrawMode
        {
            get
            {
                return DB.GetSettings().WRITING == 1 && KanaHelper.IsSingleKjWord(w.KJ) && w.FIRSTSINGLEKJ == 1 && !string.IsNullOrEmpty(w.CORDS) && !string.IsNullOrEmpty(w.RELS);
            }
        }

        public Color ButtonBackgroundColor => Theme.ButtonBackgroundColor;

        void SetMultiPickerData()
        {
            MultiPickerCorrectString = w.KJ;
            MultiPickerTrickies = Trickies.KjChars(w, cramming).ConfigureAwait(false).GetAwaiter().GetResult();
        }

        public ICommand ReportIssueButtonHit => new Command(() =>
        {
        });

        void ShowReportIssueButton()
        {
        }

        public bool ReportIssueVisible
        {
            get => reportIssueVisible;
            set => Set(ref reportIssueVisible, value);
        }

        // WRITERS
        public ICommand DrawViewDone => new Command(async () => {

            if (!string.IsNullOrEmpty(IncorrectStrokeMessage) && w != null && (w.KJ.Equals("一") || w.KJ.Equals("四")))      
            {
                ShowReportIssueButton();
            }
            else if (string.IsNullOrEmpty(IncorrectStrokeMessage))
            {
                if (!correctFirstTime)
                    ShowReportIssueButton();

                MakeOKButtonVisibleAndEnabled();
                ShowOKButton();
            }
            else
            {
                ShowReportIssueButton();
            }
        });

        public ICommand DrawViewHideHint => new Command(async () =>
        {
            HideOKOrHintButton();
        });

        /// <summary>
        /// Disables and half-dims the OK button while the audio replays; AudioFinished restores
        /// both.
        /// </summary>
        public ICommand PlayButtonHit => new Command(() =>
        {
            OKButtonEnabled = false;
            PlayAndOkButtonOpacity = .5;
            Global.AudioPlayer.Play(w.AUDIOFILE, DB.GetSettings().VOICEGENDER, w.KShow);
        });

        /// <summary>
        /// As Show Hint, a tap forfeits first-time credit, shows the dots at the partial opacity,
        /// and hides the button. As OK, a tap detaches AudioFinished from the shared audio player
        /// (the base constructor attached it) and then reports the answer.
        /// </summary>
        public ICommand OkButtonHit => new Command(() =>
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                if (isOkButtonShowingHint)
                {
                    CorrectFirstTime = false;
                    DotsVisible = true;
                    HintOpacity = partialHintOpacity;
                    HideOKOrHintButton();
                }
                else
                {
                    Global.AudioPlayer.audioFinished -= AudioFinished;
                    questionViewDelegate.QuestionAnswered(firstQuestionAnsweredCorrectly && CorrectFirstTime);
                }
            });
        });


        /// <summary>
        /// A correct pick ends the first stage and reruns SetUIForMode to lay out the second stage,
        /// which also starts the audio. A wrong pick vibrates, loses first-stage credit, and dims
        /// that button to 0.15.
        /// </summary>
        protected override void ButtonHit(int buttonNum)
        {
            if (buttonNum == correctButtonNum)
            {
                firstSelection = false;
                SetUIForMode(mode);
            }
            else
            {
                Global.Vibrate();
                firstQuestionAnsweredCorrectly = false;
                MakeButtonHalfVisible(buttonNum);
            }
        }

        /// <summary>
        /// Fired by the shared audio player when playback ends, including replays started from
        /// PlayButtonHit.
        /// </summary>
        protected override void AudioFinished(object sender, EventArgs args)
        {
            MakeOKButtonVisibleAndEnabled();
        }

        void MakeOKButtonVisibleAndEnabled()
        {
            OKButtonEnabled = true;
            PlayAndOkButtonOpacity = 1.0;
        }

        /// <summary>
        /// Turns the shared button into its OK form and shows the play button. It also disables the
        /// picker so the answer is fixed once it is given.
        /// </summary>
        void ShowOKButton()
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                IsPlayButtonVisible = true;
                OKButtonColor = Theme.AffirmativeButtonColor;
                OKButtonText = "OK";
                IsIOSOKButtonVisible = true;
                IsOkButtonVisible = true;
                isOkButtonShowingHint = false;
                IsMultiPickerEnabled = false;
            });
        }

        public bool IsIOSOKButtonVisible
        {
            get => isIOSOKButtonVisible;
            set => Set(ref isIOSOKButtonVisible, value);
        }

        /// <summary>
        /// Turns the shared button into its Show Hint form, so the next OkButtonHit reveals the
        /// hint rather than answering. OKButtonEnabled is left as it is.
        /// </summary>
        void ShowHintButton()
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                IsPlayButtonVisible = false;
                OKButtonColor = Theme.CautionButtonColor;
                OKButtonText = "Show Hint";
                IsOkButtonVisible = true;
                isOkButtonShowingHint = true;
            });
        }

        /// <summary>
        /// Hides the shared button in both its forms and enables the picker again.
        /// </summary>
        void HideOKOrHintButton()
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                IsPlayButtonVisible = false;
                OKButtonText = "";
                IsOkButtonVisible = false;
                isOkButtonShowingHint = false;
                IsMultiPickerEnabled = true;
            });
        }

        /// <summary>
        /// Progress of 2 or below (negatives included) gives Show, 3 gives Partial, and 4 or above
        /// gives Hidden. AlmostHidden is never returned.
        /// </summary>
        static HintVisibility GetHintVisibilityForProgress(int progress)
        {
            if (progress <= 2)
                return HintVisibility.Show;
            else if (progress == 3)
                return HintVisibility.Partial;

            return HintVisibility.Hidden;
        }

        public bool IsIOSMultiPickerVisible => Global.IsIOS;

        public bool IsAndroidMultiPickerVisible => Global.IsAndroid;

        public Color DrwViewBackgroundColor => Theme.ButtonBackgroundColor;

        public string SpecialType
        {
            get => specialType;
            set => Set(ref specialType, value);
        }

        public bool IsSpecialTypeVisible => !string.IsNullOrEmpty(SpecialType);


        public string MultiPickerCorrectString
        {
            get => multiPickerCorrectString;
            set => Set(ref multiPickerCorrectString, value);
        }

        public string MultiPickerTrickies
        {
            get => multiPickerTrickies;
            set => Set(ref multiPickerTrickies, value);
        }

        public bool IsWideButtonModeVisible
        {
            get => isWideButtonModeVisible;
            set => Set(ref isWideButtonModeVisible, value);
        }

        public bool IsDrawModeVisible
        {
            get => isDrawModeVisible;
            set => Set(ref isDrawModeVisible, value);
        }

        public bool IsMultiModeVisible
        {
            get => isMultiModeVisible;
            set => Set(ref isMultiModeVisible, value);
        }

        public bool IsPlayButtonVisible
        {
            get => isPlayButtonVisible;
            set => Set(ref isPlayButtonVisible, value);
        }

        public bool IsOkButtonVisible
        {
            get => isOkButtonVisible;
            set => Set(ref isOkButtonVisible, value);
        }

        public string Cords
        {
            get => cords;
            set => Set(ref cords, value);
        }

        public string Rels
        {
            get => rels;
            set => Set(ref rels, value);
        }

        /// <summary>
        /// Kept as a string such as "0.25" rather than a number.
        /// </summary>
        public string HintOpacity
        {
            get => hintOpacity;
            set => Set(ref hintOpacity, value);
        }

        public string IncorrectStrokeMessage
        {
            get => incorrectStrokeMessage;
            set => Set(ref incorrectStrokeMessage, value);
        }

        public string HintChar
        {
            get => hintChar;
            set => Set(ref hintChar, value);
        }

        public bool DotsVisible
        {
            get => dotsVisible;
            set => Set(ref dotsVisible, value);
        }

        public bool CorrectFirstTime
        {
            get => correctFirstTime;
            set => Set(ref correctFirstTime, value);
        }

        public bool OKButtonEnabled
        {
            get => okButtonEnabled;
            set => Set(ref okButtonEnabled, value);
        }

        public bool IsMultiPickerEnabled
        {
            get => isMultiPickerEnabled;
            set => Set(ref isMultiPickerEnabled, value);
        }

        public string OKButtonText
        {
            get => okButtonText;
            set => Set(ref okButtonText, value);
        }

        public Color OKButtonColor
        {
            get => okButtonColor;
            set => Set(ref okButtonColor, value);
        }

        /// <summary>
        /// 1.0 while the OK button is usable, and 0.5 while audio replays after the play button is
        /// pressed.
        /// </summary>
        public double PlayAndOkButtonOpacity
        {
            get => playAndOkButtonOpacity;
            set => Set(ref playAndOkButtonOpacity, value);
        }
    }
}
