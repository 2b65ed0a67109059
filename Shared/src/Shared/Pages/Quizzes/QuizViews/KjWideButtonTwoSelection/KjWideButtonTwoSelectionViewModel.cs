/*
 * Holds the state shared by four-button quiz questions: the W item, the mode, the delegate, the
 * label texts, and each button's text and opacity, all exposed as bindable properties. The
 * constructor stores its arguments and attaches AudioFinished to the shared Global.AudioPlayer. It
 * then calls the abstract SetUIForMode and LoadOptionsFireAndForget, so a subclass's overrides run
 * before that subclass's own constructor body. Each ButtonNHit command passes a fixed index from 0
 * to 3 to the abstract ButtonHit, and HideButton and MakeButtonHalfVisible use the same index to
 * change one button's opacity.
 */
using GalaSoft.MvvmLight;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Shared.Helpers;
using Shared.Model;
using Shared.Model.SqlEntities;
using System;
using System.Windows.Input;

namespace Shared.Pages.Quizzes.QuizViews
{
    public abstract class KjWideButtonTwoSelectionViewModel : QuizSubViewModel
    {
        protected W w;
        protected QuizMode mode;
        protected IQuestionViewDelegate questionViewDelegate;
        protected string fontFamily;
        protected string topLabelText;
        protected FormattedString bottomLabelText;
        protected bool isBottomLabelVisible;
        protected bool cramming;
        string j;

        protected FormattedString button0FormattedTextEnglish;
        protected FormattedString button1FormattedTextEnglish;
        protected FormattedString button2FormattedTextEnglish;
        protected FormattedString button3FormattedTextEnglish;
        protected FormattedString button0FormattedTextKana;
        protected FormattedString button1FormattedTextKana;
        protected FormattedString button2FormattedTextKana;
        protected FormattedString button3FormattedTextKana;
        protected double button0Opacity;
        protected double button1Opacity;
        protected double button2Opacity;
        protected double button3Opacity;

        /// <summary>
        /// True while the four-button stage is shown; subclasses clear it to move on to the next
        /// stage.
        /// </summary>
        protected bool firstSelection = true;
        /// <summary>
        /// 4 matches none of the indexes 0 to 3, so no press counts as correct until a subclass
        /// stores the real index.
        /// </summary>
        protected int correctButtonNum = 4;
        protected bool answeredCorrectly = true;

        public KjWideButtonTwoSelectionViewModel(IQuestionViewDelegate questionViewDelegate, W w, QuizMode mode, bool cramming)
        {
            this.questionViewDelegate = questionViewDelegate;
            this.w = w;
            this.mode = mode;
            this.cramming = cramming;

            // The subscription lasts until a subclass removes it; KjDrawViewModel does this in
            // OkButtonHit.
            Global.AudioPlayer.audioFinished += AudioFinished;

            // Both calls are virtual calls made from the constructor. Their overrides can rely
            // only on the fields assigned above and on subclass field initializers, not on
            // anything the subclass constructor body sets.
            SetUIForMode(mode);

            LoadOptionsFireAndForget();

        }

        /// <summary>
        /// Opacity 0 hides the button. Numbers outside 0 to 3 match no case and change nothing.
        /// </summary>
        protected void HideButton(int buttonNum)
        {
            switch (buttonNum)
            {
                case 0:
                    Button0Opacity = 0;
                    break;
                case 1:
                    Button1Opacity = 0;
                    break;
                case 2:
                    Button2Opacity = 0;
                    break;
                case 3:
                    Button3Opacity = 0;
                    break;
            }
        }

        /// <summary>
        /// Dims the button to 0.15 without removing it. Numbers outside 0 to 3 are ignored.
        /// </summary>
        protected void MakeButtonHalfVisible(int buttonNum)
        {
            switch (buttonNum)
            {
                case 0:
                    Button0Opacity = .15;
                    break;
                case 1:
                    Button1Opacity = .15;
                    break;
                case 2:
                    Button2Opacity = .15;
                    break;
                case 3:
                    Button3Opacity = .15;
                    break;
            }
        }

        /// <summary>
        /// Returns an empty string when SUBTYPE is null.
        /// </summary>
        public string SpecialNote
        {
            get => !string.IsNullOrEmpty(w.SUBTYPE)  ? w.SUBTYPE : string.Empty;
        }

        public bool IsSpecialNoteVisible => !string.IsNullOrEmpty(w.SUBTYPE) ? true : false;

        public string FontFamily
        {
            get => fontFamily;
            set => Set(ref fontFamily, value);
        }
        public string J
        {
            get => j;
            set => Set(ref j, value);
        }

        public string TopLabelText
        {
            get => topLabelText;
            set => Set(ref topLabelText, value);
        }

        public FormattedString BottomLabelText
        {
            get => bottomLabelText;
            set => Set(ref bottomLabelText, value);
        }

        public bool IsBottomLabelVisible
        {
            get => isBottomLabelVisible;
            set => Set(ref isBottomLabelVisible, value);
        }

        public FormattedString Button0FormattedTextEnglish
        {
            get => button0FormattedTextEnglish;
            set => Set(ref button0FormattedTextEnglish, value);
        }
        public FormattedString Button1FormattedTextEnglish
        {
            get => button1FormattedTextEnglish;
            set => Set(ref button1FormattedTextEnglish, value);
        }
        public FormattedString Button2FormattedTextEnglish
        {
            get => button2FormattedTextEnglish;
            set => Set(ref button2FormattedTextEnglish, value);
        }
        public FormattedString Button3FormattedTextEnglish
        {
            get => button3FormattedTextEnglish;
            set => Set(ref button3FormattedTextEnglish, value);
        }

        public FormattedString Button0FormattedTextKana
        {
            get => button0FormattedTextKana;
            set => Set(ref button0FormattedTextKana, value);
        }
        public FormattedString Button1FormattedTextKana
        {
            get => button1FormattedTextKana;
            set => Set(ref button1FormattedTextKana, value);
        }
        public FormattedString Button2FormattedTextKana
        {
            get => button2FormattedTextKana;
            set => Set(ref button2FormattedTextKana, value);
        }
        public FormattedString Button3FormattedTextKana
        {
            get => button3FormattedTextKana;
            set => Set(ref button3FormattedTextKana, value);
        }

        public double Button0Opacity
        {
            get => button0Opacity;
            set => Set(ref button0Opacity, value);
        }

        public double Button1Opacity
        {
            get => button1Opacity;
            set => Set(ref button1Opacity, value);
        }

        public double Button2Opacity
        {
            get => button2Opacity;
            set => Set(ref button2Opacity, value);
        }

        public double Button3Opacity
        {
            get => button3Opacity;
            set => Set(ref button3Opacity, value);
        }

        /// <summary>
        /// The index each command passes has to line up with correctButtonNum and the matching
        /// ButtonN text and opacity properties.
        /// </summary>
        public ICommand Button0Hit => new Command(() => ButtonHit(0));
        public ICommand Button1Hit => new Command(() => ButtonHit(1));
        public ICommand Button2Hit => new Command(() => ButtonHit(2));
        public ICommand Button3Hit => new Command(() => ButtonHit(3));

        /// <summary>
        /// A subclass's SetUIForMode and LoadOptionsFireAndForget run from this constructor,
        /// ButtonHit runs on every button press, and AudioFinished runs whenever the shared player
        /// finishes.
        /// </summary>
        protected abstract void SetUIForMode(QuizMode mode);
        protected abstract void LoadOptionsFireAndForget();
        protected abstract void ButtonHit(int buttonNum);
        protected abstract void AudioFinished(object sender, EventArgs args);
    }
}
