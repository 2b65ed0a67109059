/*
 * Runs one multiple-choice quiz question with four wide answer buttons, in one of two modes. In
 * KjAndKToE there is a single round of English choices. In KjToKToE there is first a kana round
 * and then an English round for the same item. SetUIForMode sets the labels, fonts and which
 * button group or self-grade control is visible, and LoadOptionsFireAndForget fetches the four
 * option texts on a background task and posts them to the main thread. The firstSelection flag
 * decides which round is active; ButtonHit and the self-grade reveal clear it, then call
 * SetUIForMode and LoadOptionsFireAndForget in that order to start the second round.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Shared.Model;
using Shared.Model.SqlEntities;
using GalaSoft.MvvmLight;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.ApplicationModel;

using Shared.Helpers;

using Microsoft.Maui;
using Microsoft.Maui.Graphics.Platform;
using Microsoft.Maui.Controls.Shapes;

namespace Shared.Pages.Quizzes.QuizViews
{
    public class KjWideButtonViewModel : KjWideButtonTwoSelectionViewModel
    {
        /// <summary>
        /// All shared state (questionViewDelegate, w, mode, cramming, firstSelection) is held by
        /// the base class, so nothing is initialised here.
        /// </summary>
        public KjWideButtonViewModel(IQuestionViewDelegate questionViewDelegate, W w, QuizMode mode, bool cramming) : base (questionViewDelegate, w, mode, cramming)
        {

        }

        /// <summary>
        /// Expects firstSelection to already match the round being shown. Settings are read once
        /// for the visibility flags, while audio speed and voice are read from DB again. Every
        /// property write is posted to the main thread, so it lands after this method returns, in
        /// posting order.
        /// </summary>
        protected override void SetUIForMode(QuizMode mode)
        {
            var settings = DB.GetSettings();

            questionViewDelegate.SetInstructionText("Which of these is...");

            // Blanks all eight option texts so the previous round's answers are not shown while
            // LoadOptionsFireAndForget fetches new ones.
            MainThread.BeginInvokeOnMainThread(() =>
            {
                Button0FormattedTextKana = "";
                Button1FormattedTextKana = "";
                Button2FormattedTextKana = "";
                Button3FormattedTextKana = "";

                Button0FormattedTextEnglish = "";
                Button1FormattedTextEnglish = "";
                Button2FormattedTextEnglish = "";
                Button3FormattedTextEnglish = "";
            });

            // Audio plays only when AUDIOSPEED is above zero. A HANGULKTOEANSWERFORMAT of 0 shows
            // the English buttons and 1 shows the self-grade reveal button; any other value shows
            // neither.
            if (mode == QuizMode.KjAndKToE)
            {
                if (DB.GetSettings().AUDIOSPEED > 0)
                {
                    Global.AudioPlayer.Play(w, DB.GetSettings().VOICEGENDER);
                }

                MainThread.BeginInvokeOnMainThread(() =>
                {
                    FontFamily = Global.EnglishFont;
                    J = w.J;
                    TopLabelText = w.KJ;
                    BottomLabelText = w.KShow;
                    IsBottomLabelVisible = true;
                    AreKanaButtonsVisible = false;
                    AreEnglishButtonsVisible = settings.HANGULKTOEANSWERFORMAT == 0;
                    AreSelfGradeButtonsVisible = false;
                    IsShowSelfGradeAnswerButtonVisible = settings.HANGULKTOEANSWERFORMAT == 1;
                });
            }
            else if (mode == QuizMode.KjToKToE)
            {
                // Kana round: no audio, furigana hidden, and HANGULETOKANSWERFORMAT picks between
                // the kana buttons (0) and the self-grade view with its reveal button (1).
                if (firstSelection)
                {
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        FontFamily = Global.KanaFont;
                        J = w.J;
                        IsFuriganaVisible = false;
                        TopLabelText = w.KJ;
                        BottomLabelText = w.KShow;

                        AreKanaButtonsVisible = settings.HANGULETOKANSWERFORMAT == 0;
                        AreEnglishButtonsVisible = false;
                        AreSelfGradeButtonsVisible = false;
                        IsShowSelfGradeAnswerButtonVisible = settings.HANGULETOKANSWERFORMAT == 1;

                        IsSelfGradedViewVisible = settings.HANGULETOKANSWERFORMAT == 1;
                        IsSelfGradeEnglishVisible = false;
                    });
                }
                else
                {
                    // In KjToKToE the audio is played only here, when the English round starts.
                    if (DB.GetSettings().AUDIOSPEED > 0)
                    {
                        Global.AudioPlayer.Play(w, DB.GetSettings().VOICEGENDER);
                    }
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        FontFamily = Global.KanaFont;
                        // Furigana is shown in the English round.
                        IsFuriganaVisible = true;
                        J = w.J;
                        AreKanaButtonsVisible = false;
                        AreEnglishButtonsVisible = true;

                        AreKanaButtonsVisible = false;
                        // Both writes run in order within the same posted action, so the format
                        // setting, not the earlier true, decides what is finally shown.
                        AreEnglishButtonsVisible = settings.HANGULKTOEANSWERFORMAT == 0;
                        AreSelfGradeButtonsVisible = false;
                        IsShowSelfGradeAnswerButtonVisible = settings.HANGULKTOEANSWERFORMAT == 1;
                    });
                }
            }
        }

        /// <summary>
        /// Exposes the global fonts so the view can bind to them.
        /// </summary>
        public string KanaFont
        {
            get
            {
                return Global.KanaFont;
            }
        }

        public string EnglishFont
        {
            get
            {
                return Global.EnglishFont;
            }
        }

        /// <summary>
        /// Backing fields for the bindable flags below. Each setter goes through Set, which keeps
        /// the field and the bound view in step.
        /// </summary>
        bool isFuriganaVisible;
        public bool IsFuriganaVisible
        {
            get
            { return isFuriganaVisible; }
            set
            {
                Set(ref isFuriganaVisible, value);
            }
        }

        bool areKanaButtonsVisible;

        public bool AreKanaButtonsVisible
        {
            get
            { return areKanaButtonsVisible; }
            set
            {
                Set(ref areKanaButtonsVisible, value);
            }
        }

        bool areEnglishButtonsVisible;

        public bool AreEnglishButtonsVisible
        {
            get
            { return areEnglishButtonsVisible; }
            set
            {
                Set(ref areEnglishButtonsVisible, value);
            }
        }

        bool areSelfGradeButtonsVisible;

        public bool AreSelfGradeButtonsVisible
        {
            get
            { return areSelfGradeButtonsVisible; }
            set
            {
                Set(ref areSelfGradeButtonsVisible, value);
            }
        }

        bool isShowSelfGradeAnswerButtonVisible;

        public bool IsShowSelfGradeAnswerButtonVisible
        {
            get
            { return isShowSelfGradeAnswerButtonVisible; }
            set
            {
                Set(ref isShowSelfGradeAnswerButtonVisible, value);
            }
        }

        bool isSelfGradedViewVisible;

        public bool IsSelfGradedViewVisible
        {
            get
            { return isSelfGradedViewVisible; }
            set
            {
                Set(ref isSelfGradedViewVisible, value);
            }
        }

        bool isSelfGradeEnglishVisible;

        public bool IsSelfGradeEnglishVisible
        {
            get
            { return isSelfGradeEnglishVisible; }
            set
            {
                Set(ref isSelfGradeEnglishVisible, value);
            }
        }

        string selfGradeEnglishText;

        public string SelfGradeEnglishText
        {
            get
            { return selfGradeEnglishText; }
            set
            {
                Set(ref selfGradeEnglishText, value);
            }
        }

        /// <summary>
        /// Picks the round with the same condition that ButtonHit and the reveal command use.
        /// English options come from Trickies.Engs and kana options from Trickies.KanaWords. Any
        /// other mode returns before touching the buttons. The task is not awaited, so the options
        /// appear some time after the call.
        /// </summary>
        protected override void LoadOptionsFireAndForget()
        {
            Task.Run(async () =>
            {
                string useFont = Global.EnglishFont;
                bool loadEnglishButtons = false;
                bool loadKanaButtons = false;

                TrickyData trickies;
                if (mode == QuizMode.KjAndKToE || (mode == QuizMode.KjToKToE && !firstSelection))
                {
                    loadEnglishButtons = true;
                    // ConfigureAwait(false) lets the rest of the code run on any thread, which is
                    // why the button updates below are posted to the main thread.
                    trickies = await Trickies.Engs(w, cramming, false).ConfigureAwait(false);
                }
                else if (mode == QuizMode.KjToKToE && firstSelection)
                {
                    useFont = Global.KanaFont;
                    loadKanaButtons = true;
                    trickies = await Trickies.KanaWords(w, cramming, true).ConfigureAwait(false);
                }
                else
                {
                    return;
                }

                MainThread.BeginInvokeOnMainThread(() =>
                {
                    // ButtonHit and CorrectButtonHit compare against correctButtonNum. For
                    // example, if CorrectNum is 2, only a tap on button 2 counts as correct.
                    correctButtonNum = trickies.CorrectNum;

                    if (loadEnglishButtons)
                    {
                        // OptionTexts is indexed 0 to 3, so the options must have at least four
                        // entries.
                        Button0FormattedTextEnglish = trickies.OptionTexts[0].GetFormattedString(useFont, 10, Colors.White);
                        Button1FormattedTextEnglish = trickies.OptionTexts[1].GetFormattedString(useFont, 10, Colors.White);
                        Button2FormattedTextEnglish = trickies.OptionTexts[2].GetFormattedString(useFont, 10, Colors.White);
                        Button3FormattedTextEnglish = trickies.OptionTexts[3].GetFormattedString(useFont, 10, Colors.White);
                    }
                    if (loadKanaButtons)
                    {
                        Button0FormattedTextKana = trickies.OptionTexts[0].GetFormattedString(useFont, 10, Colors.White);
                        Button1FormattedTextKana = trickies.OptionTexts[1].GetFormattedString(useFont, 10, Colors.White);
                        Button2FormattedTextKana = trickies.OptionTexts[2].GetFormattedString(useFont, 10, Colors.White);
                        Button3FormattedTextKana = trickies.OptionTexts[3].GetFormattedString(useFont, 10, Colors.White);
                    }

                    // Restoring full opacity undoes any MakeButtonHalfVisible dimming left from
                    // wrong taps in the previous round.
                    Button0Opacity = 1;
                    Button1Opacity = 1;
                    Button2Opacity = 1;
                    Button3Opacity = 1;
                });
            });
        }

        /// <summary>
        /// Each get returns a new Command. It routes through ButtonHit with correctButtonNum, so it
        /// always takes the correct-answer branch, including the switch to the English round.
        /// </summary>
        public ICommand CorrectButtonHit
        {
            get
            {
                return new Command(() =>
                {
                    ButtonHit(correctButtonNum);
                });
            }
        }

        /// <summary>
        /// Reports a wrong answer at once, with no vibration, no dimming and no second round.
        /// </summary>
        public ICommand IncorrectButtonHit
        {
            get
            {
                return new Command(() =>
                {
                    questionViewDelegate.QuestionAnswered(false);
                });
            }
        }

        /// <summary>
        /// Hides the reveal button. In an English round it shows w.ENG and the self-grade buttons.
        /// In the kana round it moves on to the English round, the same way a correct kana tap
        /// does.
        /// </summary>
        public ICommand ShowSelfGradeAnswerButtonHit
        {
            get
            {
                return new Command(() =>
                {
                    IsShowSelfGradeAnswerButtonVisible = false;
                    if (mode == QuizMode.KjAndKToE || (mode == QuizMode.KjToKToE && !firstSelection))
                    {
                        SelfGradeEnglishText = w.ENG;
                        IsSelfGradeEnglishVisible = true;
                        AreSelfGradeButtonsVisible = true;
                    }
                    else
                    {
                        firstSelection = false;
                        SetUIForMode(mode);
                        LoadOptionsFireAndForget();
                    }
                });
            }
        }

        /// <summary>
        /// A correct tap in the final round reports answeredCorrectly. That value is only ever set
        /// to false in this class, so a single wrong tap in either round makes the result false.
        /// For example, wrong kana, then right kana, then right English gives
        /// QuestionAnswered(false).
        /// </summary>
        protected override void ButtonHit(int buttonNum)
        {
            if (buttonNum == correctButtonNum)
            {
                if (mode == QuizMode.KjAndKToE || (mode == QuizMode.KjToKToE && !firstSelection))
                {
                    questionViewDelegate.QuestionAnswered(answeredCorrectly);
                }
                else
                {
                    firstSelection = false;
                    SetUIForMode(mode);
                    LoadOptionsFireAndForget();
                }
            }
            else
            {
                // A wrong tap vibrates, marks the question as missed and dims that button, but the
                // question stays open for another try.
                Global.Vibrate();
                answeredCorrectly = false;
                MakeButtonHalfVisible(buttonNum);
            }
        }

        /// <summary>
        /// Finishing the audio triggers nothing in this view.
        /// </summary>
        protected override void AudioFinished(object sender, EventArgs args)
        {
        }

        /// <summary>
        /// Returns -1 on iOS and 1000 elsewhere; the kana variant below uses 2000 instead of 1000.
        /// </summary>
        public int ButtonMaxHeight
        {
            get
            {
                if (Global.IsIOS)
                {
                    return -1;
                }
                else
                {
                    return 1000;
                }
            }
        }

        public int KanaButtonMaxHeight
        {
            get
            {
                if (Global.IsIOS)
                {
                    return -1;
                }
                else
                {
                    return 2000;
                }
            }
        }

        /// <summary>
        /// Read from Theme on every get, so the value follows Theme at the time the binding asks.
        /// </summary>
        public Color ButtonBackgroundColor
        {
            get
            {
                return Theme.ButtonBackgroundColor;
            }
        }
    }
}
