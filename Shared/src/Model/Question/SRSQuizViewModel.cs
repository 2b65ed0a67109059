/*
 * Drives one spaced-repetition card for a single word. The constructor picks the quiz direction
 * from the word's progress record, shows the question and, when audio is on, listens for playback
 * to end. ShowButtonHit reveals the answer and swaps the show button for the answer buttons,
 * either at once or after the answer audio finishes. Each of Button1Hit to Button5Hit writes a new
 * review schedule for the current direction through ProgressModel, then tells the delegate the
 * question was answered. The AUDIOSPEED == 1 setting is read again at each step and decides
 * whether audio plays.
 */
#region using
using Shared.Model;
using Shared.Model.SqlEntities;
using System;
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;
using System.Windows.Input;
using Shared.Helpers;
using static Shared.Global;

#endregion using
namespace Shared.Pages.Quizzes.QuizViews
{
    public class SRSQuizViewModel : ViewModel
    {
        #region members
        /// <summary>
        /// True asks the English text and reveals the Japanese; false asks the kana reading and
        /// reveals the English.
        /// </summary>
        bool eToK;
        W w;
        IQuestionViewDelegate questionViewDelegate;
        #endregion members

        #region constructor
        public SRSQuizViewModel(INavigation navigation, IQuestionViewDelegate questionViewDelegate, W w, Prog prog) : base(navigation)
        {
            this.questionViewDelegate = questionViewDelegate;
            this.w = w;
            // A next-review time more than five years in the past counts as unset, so that
            // direction is asked first.
            DateTime empty = DateTime.Now.AddYears(-5);
            // Otherwise the direction whose next review is earlier is asked, and a tie goes to the
            // other direction; for example, ETOK_NEXTR yesterday and KTOE_NEXTR tomorrow gives
            // eToK = true.
            eToK = prog.ETOK_NEXTR < empty || prog.ETOK_NEXTR < prog.KTOE_NEXTR;
            ShowQuestion();

            if (DB.GetSettings().AUDIOSPEED == 1)
            {
                // Subscribed only when audio is on, because without audio ShowButtonHit reveals
                // the answer buttons itself.
                AudioPlayer.audioFinished += new EventHandler<EventArgs>(AudioFinished);
            }
        }
        #endregion constructor

        #region methods
        void ShowQuestion()
        {
            // Clearing the English answer keeps a previous value from showing before the reveal.
            EAnswer = "";
            ShowShowButton = true;
            if (eToK){
                EQuestion = w.ENG;
                if (DB.GetSettings().AUDIOSPEED == 1)
                  AudioPlayer.PlayEnglish(w.ENG, 1);
            }else
            {
                // Shows only the kana reading derived from the furigana string; the reveal later
                // replaces it with the full w.J text.
                JQuestion = FuriganaHelper.KanaFromFuriganaString(w.J);
                if (DB.GetSettings().AUDIOSPEED == 1)
                    AudioPlayer.Play(w, 1);
            }
          
        }
        #endregion methods

        #region event handlers
        protected void AudioFinished(object sender, EventArgs args)
        {
            // The question audio raises this event too, so this flag keeps the answer buttons
            // hidden until the answer audio started by ShowButtonHit has ended.
            if (playingAnswer)
            {
                ShowShowButton = false;
                ShowAnswerButtons = true;
            }
           
        }
        #endregion event handlers

        #region properties
        /// <summary>
        /// Set when the answer is revealed and never cleared in this class, so any playback that
        /// finishes later also shows the answer buttons.
        /// </summary>
        bool playingAnswer = false;
        bool showShowButton;
        public bool ShowShowButton
        {
            get { return showShowButton; }
            set { Set(ref showShowButton, value); }
        }

        bool showAnswerButtons;
        public bool ShowAnswerButtons
        {
            get { return showAnswerButtons; }
            set { Set(ref showAnswerButtons, value); }
        }
        string jQuestion;
        public string JQuestion
        {
            get { return jQuestion; }
            set { Set(ref jQuestion, value); }
        }
        string eQuestion;
        public string EQuestion
        {
            get { return eQuestion; }
            set { Set(ref eQuestion, value); }
        }
        string jAnswer;
        public string JAnswer
        {
            get { return jAnswer; }
            set { Set(ref jAnswer, value); }
        }
        string eAnswer;
        public string EAnswer
        {
            get { return eAnswer; }
            set { Set(ref eAnswer, value); }
        }

        bool isAnswerVisible;
        public bool IsAnswerVisible
        {
            get { return isAnswerVisible; }
            set { Set(ref isAnswerVisible, value); }
        }
        #endregion properties

        #region commands
        public ICommand ShowButtonHit
        {
            get
            {
                return new Command(async () => {
                    
                    // Set before the answer audio starts, so the AudioFinished call for that audio
                    // sees the flag.
                    playingAnswer = true;
                    if (eToK)
                    {
                        // The text changes are posted to the main thread, while the audio call and
                        // the button switch below run on the command's own thread.
                        MainThread.BeginInvokeOnMainThread(() =>
                        {
                            JAnswer = w.J;
                            IsAnswerVisible = true;
                        });

                        // With audio on, the buttons wait for AudioFinished; without it they
                        // appear immediately.
                        if (DB.GetSettings().AUDIOSPEED == 1)
                            AudioPlayer.Play(w, 1);
                        else
                        {
                            ShowShowButton = false;
                            ShowAnswerButtons = true;
                        }
                    }
                    else
                    {
                        MainThread.BeginInvokeOnMainThread(() =>
                        {
                            JQuestion = w.J;

                            EAnswer = w.ENG;
                            IsAnswerVisible = true;
                        });
                        if (DB.GetSettings().AUDIOSPEED == 1)
                            AudioPlayer.PlayEnglish(w.ENG, 1);
                        else
                        {
                            ShowShowButton = false;
                            ShowAnswerButtons = true;
                        }
                    }

                    
                });
            }
        }


        public ICommand Button1Hit
        {
            get
            {
                return new Command(async () => {
                    // ConfigureAwait(false) lets the delegate call run on a thread-pool thread,
                    // whereas the other buttons resume on the captured context; this overload also
                    // takes an extra true argument.
                    await ProgressModel.SetProgressForW(w, true, eToK, 180).ConfigureAwait(false);
                    questionViewDelegate.QuestionAnswered(true);
                });
            }
        }
        public ICommand Button2Hit
        {
            get
            {
                return new Command(async () => {
                    // Button2Hit and Button3Hit both use SetProgressForWForExactMins and differ
                    // only in the value passed, 1 and 30.
                    await ProgressModel.SetProgressForWForExactMins(w, eToK, 1);
                    questionViewDelegate.QuestionAnswered(true);
                });
            }
        }

        public ICommand Button3Hit
        {
            get
            {
                return new Command(async () => {
                    await ProgressModel.SetProgressForWForExactMins(w, eToK, 30);
                    questionViewDelegate.QuestionAnswered(true);
                });
            }
        }
        public ICommand Button4Hit
        {
            get
            {
                return new Command(async () => {
                    // Passes 60 * 12 = 720 to the at-least variant.
                    await ProgressModel.SetProgressForWForAtLeast(w, eToK, 60 * 12);
                    questionViewDelegate.QuestionAnswered(true);
                });
            }
        }
        public ICommand Button5Hit
        {
            get
            {
                return new Command(async () => {
                 // Uses the three-argument SetProgressForW overload, without the true flag that
                 // Button1Hit passes.
                 await ProgressModel.SetProgressForW(w, eToK, 2628000);
                 questionViewDelegate.QuestionAnswered(true);
                });
            }
        }
        #endregion commands
    }
}
