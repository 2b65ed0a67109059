/*
 * Runs one hands-free review item from start to finish. The view model sets the question and
 * answer text, fonts and area heights for the review direction, then plays the question audio.
 * When that audio ends it waits for a time that grows with the answer's length, reveals the answer
 * and plays the answer audio. When the answer audio ends it waits again and raises
 * AudioFinishedPlaying. The playingAnswer flag and the self-removing audioFinished handler decide
 * which step each finish event advances, and Paused stops the chain. Status commands write the
 * user's rating into the shared ReviewData, which snapshots a Prog and loads its word.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Shared.Model.SqlEntities;
using Shared.Helpers;
using System.Windows.Input;
using Shared.Model;
using GalaSoft.MvvmLight.Command;

namespace Shared.Controls
{
    /// <summary>
    /// The constructor starts the question audio at once, so creating an instance has an audible
    /// side effect. Review state lives in the ReviewData passed in, not in this object.
    /// </summary>
    public class HandsFreeQuestionViewModel : ViewModel
    {
        /// <summary>
        /// Raised from a thread-pool task after the answer audio ends and the post-answer wait
        /// elapses. It is not raised if Paused was set when that audio ended.
        /// </summary>
        public event EventHandler<EventArgs> AudioFinishedPlaying;

        public event EventHandler<EventArgs> GotWrongToggledTrue;

        public event EventHandler<EventArgs> GotWrongToggledFalse;

        public event EventHandler<EventArgs> MissedToggledTrue;

        public event EventHandler<EventArgs> MissedToggledFalse;

        private bool gotRight = true;

        /// <summary>
        /// Shared with the caller, which reads back HandsFreeQuestionStatus after the status
        /// commands set it.
        /// </summary>
        public ReviewData ReviewData;

        /// <summary>
        /// Lowercase hex tick count from GenerateUNID, set once in the constructor.
        /// </summary>
        public string UNID;

        /// <summary>
        /// Set by SetAudioSubscription and cleared by AudioFinished, so it is true between starting
        /// a playback and its finish event.
        /// </summary>
        private bool playing;
        /// <summary>
        /// Selects the phase in AudioFinished: false means the question audio just ended, true
        /// means the answer audio ended.
        /// </summary>
        private bool playingAnswer;
        /// <summary>
        /// When set, a finish event, or the end of the wait after the question, stops the sequence.
        /// ShowAnswerAndPlayAudio clears it again.
        /// </summary>
        public bool Paused;
        /// <summary>
        /// Gates PlayAnswer, so tapping the answer does nothing until it has been revealed.
        /// </summary>
        public bool AnswerShown;
        /// <summary>
        /// Wait after the question is base plus per-character time times AnswerText.Length. For a
        /// 5-character answer, EToK waits 2500 + 400*5 = 4500 ms and the other direction waits 2500
        /// + 200*5 = 3500 ms.
        /// </summary>
        private static int Milli_Seconds_Base_Wait_After_Question = 2500;
        private static int Milli_Seconds_Per_Mora_Wait_After_EToK_Question = 400;
        private static int Milli_Seconds_Per_Mora_Wait_After_KTOE_Question = 200;
        /// <summary>
        /// Wait after the answer audio; a 5-character answer gives 2000 + 200*5 = 3000 ms before
        /// AudioFinishedPlaying.
        /// </summary>
        private static int Milli_Seconds_Base_Wait_After_Answer = 2000;
        private static int Milli_Seconds_Per_Mora_Wait_After_Answer = 200;
        /// <summary>
        /// Split between TopHeight and BotHeight by direction. EToK gives 44 on top and 66 below;
        /// the other direction swaps them.
        /// </summary>
        private static double Expected_Height_Of_Question_Area = 110;

        private string audioFile;

        private string engAudio;

        private string jAudio;

        private string questionEngAudioString;

        private string questionAudioJString;

        private string savedJQuestionText;

        private bool missedQuestion;

        private Color gotWrongTextColor = Colors.White;

        private Color missedQuestionColor = Colors.White;

        private Color thirtyMinTextColor = Colors.White;

        private Color twelveHourTextColor = Colors.White;

        private Color infTextColor = Colors.White;

        private string jQuestionText;

        private string questionFontName;

        private string answerFontName;

        private double topHeight;

        private double botHeight;

        private double answerOpacity;

        private string answerText;

        public HandsFreeQuestionViewModel(INavigation navigation, ReviewData reviewData) : base(navigation)
        {
            UNID = GenerateUNID();
            // ReviewData must be assigned before ShowQuestion, which reads it for every choice it
            // makes.
            ReviewData = reviewData;
            answerOpacity = 0;
            GotWrongTextColor = Colors.White;
            MissedQuestionColor = Colors.White;
            ShowQuestion();
        }

        /// <summary>
        /// Shows the question, plays its audio and prepares the audio to play for the answer.
        /// </summary>
        private void ShowQuestion()
        {
            // Clearing these first means PlayAnswer's emptiness checks only reflect values set for
            // this question.
            audioFile = "";
            engAudio = "";
            jAudio = "";

            // English-to-Japanese: the short English prompt gets the smaller top area, and the
            // Japanese answer uses the kanji font.
            if (ReviewData.EToK)
            {
                TopHeight = Expected_Height_Of_Question_Area * .4;
                BotHeight = Expected_Height_Of_Question_Area * .6;
                QuestionFontName = Global.EnglishFont;
                SetJQuestionText(ReviewData.W.ENG);
                AnswerFontName = Global.KanjiFont;
                SetAnswerText(ReviewData.W.J);
                questionEngAudioString = ReviewData.W.ENG;
                Global.AudioPlayer.PlayEnglish(ReviewData.W.ENG, 0);
                // Subscribes right after starting playback; the handler removes itself on the
                // first finish, so each playback advances the sequence once.
                SetAudioSubscription();
                // Furigana markup, detected by '[', is reduced to kana, falling back to the raw J
                // text if that yields nothing. jAudio only gates PlayAnswer; the audio played
                // comes from W.
                jAudio = (ReviewData.W.J.Contains("[") ? FuriganaHelper.KanaFromFuriganaString(ReviewData.W.J) : ReviewData.W.J);
                if (string.IsNullOrEmpty(jAudio))
                    jAudio = ReviewData.W.J;
            }
            else
            {
                TopHeight = Expected_Height_Of_Question_Area * .6;
                BotHeight = Expected_Height_Of_Question_Area * .4;
                QuestionFontName = Global.KanjiFont;
                // The question shows the kana reading with "[]" appended, while the full J text is
                // kept in savedJQuestionText so the reveal can restore it.
                SetJQuestionText((FuriganaHelper.KanaFromFuriganaString(ReviewData.W.J)) + "[]");
                savedJQuestionText = ReviewData.W.J;
                AnswerFontName = Global.EnglishFont;
                SetAnswerText(ReviewData.W.ENG);
                Global.AudioPlayer.Play(ReviewData.W, 0);
                SetAudioSubscription();
                engAudio = ReviewData.W.ENG;
            }
        }

        /// <summary>
        /// Setting JQuestionText goes through Set for change notification; the console logging runs
        /// on the thread pool.
        /// </summary>
        private void SetJQuestionText(string jQuestion)
        {
            JQuestionText = jQuestion;
            Task.Run(async () =>
            {
                Console.WriteLine("================================================");
                Console.WriteLine("Set J - " + jQuestion);
                Console.WriteLine("================================================");
            });
        }

        private void SetAnswerText(string answer)
        {
            AnswerText = answer;
        }

        /// <summary>
        /// Each call adds one handler, and AudioFinished removes it. Every playback needs its own
        /// call before its finish event is wanted.
        /// </summary>
        private void SetAudioSubscription()
        {
            playing = true;
            Global.AudioPlayer.audioFinished += AudioFinished;
        }

        private void AudioFinished(object sender, EventArgs args)
        {
            // Removing the handler first ensures one finish event triggers at most one step, even
            // if playback is restarted later.
            Global.AudioPlayer.audioFinished -= AudioFinished;
            playing = false;
            if (Paused)
                return;
            // Answer phase: reset the flag, then signal the end of this item after the post-answer
            // wait.
            if (playingAnswer) {
                playingAnswer = false;
                Task.Run(async () => {
                    await Task.Delay(Milli_Seconds_Base_Wait_After_Answer + (Milli_Seconds_Per_Mora_Wait_After_Answer * AnswerText.Length)).ConfigureAwait(false);
                    Global.AudioPlayer.audioFinished -= AudioFinished;
                    AudioFinishedPlaying?.Invoke(this, new EventArgs());
                });
            }
            else {
                // Question phase: flip to the answer phase before waiting, so the finish event of
                // the answer audio lands in the branch above.
                playingAnswer = true;
                Task.Run(async () => {
                    // The wait is based on AnswerText.Length, not on the question's length, and
                    // only the per-character rate differs by direction.
                    await Task.Delay(ReviewData.EToK ?
                        Milli_Seconds_Base_Wait_After_Question + (Milli_Seconds_Per_Mora_Wait_After_EToK_Question * AnswerText.Length) :
                        Milli_Seconds_Base_Wait_After_Question + (Milli_Seconds_Per_Mora_Wait_After_KTOE_Question * AnswerText.Length)).ConfigureAwait(false);
                    // Checked again because Paused may be set during the wait. Returning here
                    // leaves the answer hidden until ShowAnswerAndPlayAudio is called directly.
                    if (Paused)
                        return;
                    ShowAnswerAndPlayAudio();
                });
            }
        }

        /// <summary>
        /// Called from a thread-pool task or by outside code. Only the text and opacity changes are
        /// marshalled to the main thread; the rest runs on the caller's thread. AnswerShown must be
        /// true before PlayAnswer, or no answer audio plays.
        /// </summary>
        public void ShowAnswerAndPlayAudio()
        {
            MainThread.BeginInvokeOnMainThread(async () => {
                if (!ReviewData.EToK)
                    SetJQuestionText(ReviewData.W.J + "[]");
                AnswerOpacity = 1;
                // savedJQuestionText is only filled in the Japanese-to-English branch, so this
                // later call decides the final question text there. In EToK the question text
                // stays as first set.
                if (!string.IsNullOrEmpty(savedJQuestionText)) {
                    SetJQuestionText(savedJQuestionText);
                }
            });
            SetAudioSubscription();
            Paused = false;
            AnswerShown = true;
            PlayAnswer();
        }

        /// <summary>
        /// Read from Theme on every get, with no change notification.
        /// </summary>
        public Color ButtonBackgroundColor
        {
            get
            {
                return Theme.ButtonBackgroundColor;
            }
        }

        public string JQuestionText
        {
            get
            {
                return jQuestionText;
            }
            set
            {
                Set(ref jQuestionText, value);
            }
        }

        public string QuestionFontName
        {
            get
            {
                return questionFontName;
            }
            set
            {
                Set(ref questionFontName, value);
            }
        }

        public string AnswerFontName
        {
            get
            {
                return answerFontName;
            }
            set
            {
                Set(ref answerFontName, value);
            }
        }

        public double TopHeight
        {
            get
            {
                return topHeight;
            }
            set
            {
                Set(ref topHeight, value);
            }
        }

        public double BotHeight
        {
            get
            {
                return botHeight;
            }
            set
            {
                Set(ref botHeight, value);
            }
        }

        public double AnswerOpacity
        {
            get
            {
                return answerOpacity;
            }
            set
            {
                Set(ref answerOpacity, value);
            }
        }

        public Color GotWrongTextColor
        {
            get
            {
                return gotWrongTextColor;
            }

            set
            {
                Set(ref gotWrongTextColor, value);
            }
        }

        public Color MissedQuestionColor
        {
            get
            {
                return missedQuestionColor;
            }

            set
            {
                Set(ref missedQuestionColor, value);
            }
        }

        public Color ThirtyMinTextColor
        {
            get
            {
                return thirtyMinTextColor;
            }

            set
            {
                Set(ref thirtyMinTextColor, value);
            }
        }

        public Color TwelveHourTextColor
        {
            get
            {
                return twelveHourTextColor;
            }

            set
            {
                Set(ref twelveHourTextColor, value);
            }
        }

        public Color InfTextColor
        {
            get
            {
                return infTextColor;
            }

            set
            {
                Set(ref infTextColor, value);
            }
        }

        /// <summary>
        /// Each getter builds a new Command. The five status commands share one toggle rule:
        /// tapping the active status resets it to NA and whitens its button. Tapping any other sets
        /// that status, makes its button orange and whitens the other four, so at most one button
        /// is highlighted.
        /// </summary>
        public ICommand DidntHearButtonHit
        {
            get
            {
                return new Command(() =>
                {
                    if (ReviewData.HandsFreeQuestionStatus == HandsFreeQuestionStatus.DidntHear)
                    {
                        MissedQuestionColor = Colors.White;
                        ReviewData.HandsFreeQuestionStatus = HandsFreeQuestionStatus.NA;
                    }
                    else
                    {
                        ReviewData.HandsFreeQuestionStatus = HandsFreeQuestionStatus.DidntHear;
                        MissedQuestionColor = Theme.FlatOrange;
                        GotWrongTextColor = Colors.White;
                        ThirtyMinTextColor = Colors.White;
                        TwelveHourTextColor = Colors.White;
                        InfTextColor = Colors.White;
                    }
                });
            }
        }

        /// <summary>
        /// Same toggle rule as DidntHearButtonHit, for GotWrong.
        /// </summary>
        public ICommand GotWrongButtonHit
        {
            get
            {
                return new Command(() =>
                {
                    if (ReviewData.HandsFreeQuestionStatus == HandsFreeQuestionStatus.GotWrong)
                    {
                        GotWrongTextColor = Colors.White;
                        ReviewData.HandsFreeQuestionStatus = HandsFreeQuestionStatus.NA;
                    }
                    else
                    {
                        ReviewData.HandsFreeQuestionStatus = HandsFreeQuestionStatus.GotWrong;
                        MissedQuestionColor = Colors.White;
                        GotWrongTextColor = Theme.FlatOrange;
                        ThirtyMinTextColor = Colors.White;
                        TwelveHourTextColor = Colors.White;
                        InfTextColor = Colors.White;
                    }
                });
            }
        }

        /// <summary>
        /// Same toggle rule, for ThirtyMin.
        /// </summary>
        public ICommand ThirtyMinButtonHit
        {
            get
            {
                return new Command(() =>
                {
                    if (ReviewData.HandsFreeQuestionStatus == HandsFreeQuestionStatus.ThirtyMin)
                    {
                        ThirtyMinTextColor = Colors.White;
                        ReviewData.HandsFreeQuestionStatus = HandsFreeQuestionStatus.NA;
                    }
                    else
                    {
                        ReviewData.HandsFreeQuestionStatus = HandsFreeQuestionStatus.ThirtyMin;
                        MissedQuestionColor = Colors.White;
                        GotWrongTextColor = Colors.White;
                        ThirtyMinTextColor = Theme.FlatOrange;
                        TwelveHourTextColor = Colors.White;
                        InfTextColor = Colors.White;
                    }
                });
            }
        }

        /// <summary>
        /// Same toggle rule, for TwelveHour.
        /// </summary>
        public ICommand TwelveHourButtonHit
        {
            get
            {
                return new Command(() =>
                {
                    if (ReviewData.HandsFreeQuestionStatus == HandsFreeQuestionStatus.TwelveHour)
                    {
                        TwelveHourTextColor = Colors.White;
                        ReviewData.HandsFreeQuestionStatus = HandsFreeQuestionStatus.NA;
                    }
                    else
                    {
                        ReviewData.HandsFreeQuestionStatus = HandsFreeQuestionStatus.TwelveHour;
                        MissedQuestionColor = Colors.White;
                        GotWrongTextColor = Colors.White;
                        ThirtyMinTextColor = Colors.White;
                        TwelveHourTextColor = Theme.FlatOrange;
                        InfTextColor = Colors.White;
                    }
                });
            }
        }

        /// <summary>
        /// Same toggle rule, for Infinity.
        /// </summary>
        public ICommand InfButtonHit
        {
            get
            {
                return new Command(() =>
                {
                    if (ReviewData.HandsFreeQuestionStatus == HandsFreeQuestionStatus.Infinity)
                    {
                        InfTextColor = Colors.White;
                        ReviewData.HandsFreeQuestionStatus = HandsFreeQuestionStatus.NA;
                    } 
                    else
                    {
                        ReviewData.HandsFreeQuestionStatus = HandsFreeQuestionStatus.Infinity;
                        MissedQuestionColor = Colors.White;
                        GotWrongTextColor = Colors.White;
                        ThirtyMinTextColor = Colors.White;
                        TwelveHourTextColor = Colors.White;
                        InfTextColor = Theme.FlatOrange;
                    }
                });
            }
        }

        public string AnswerText
        {
            get
            {
                return answerText;
            }
            set
            {
                Set(ref answerText, value);
            }
        }

        /// <summary>
        /// Counts 100-nanosecond ticks from a fixed reference date to now and formats them in
        /// lowercase hex; a difference of 255 ticks gives "ff". Two calls within the same tick
        /// return the same string.
        /// </summary>
        private string GenerateUNID()
        {
            DateTime startTime = new DateTime(2016, 1, 1);
            var ticks = DateTime.Now.Ticks - startTime.Ticks;
            return ticks.ToString("x");
        }

        /// <summary>
        /// Replays the question audio without subscribing to audioFinished, so it does not advance
        /// the timed sequence.
        /// </summary>
        public ICommand QuestionHit
        {
            get
            {
                return new Command(() =>
                {
                    PlayQuestionAudio();
                });
            }
        }

        public ICommand AnswerHit
        {
            get
            {
                return new Command(() =>
                {
                    PlayAnswer();
                });
            }
        }

        /// <summary>
        /// In EToK the stored English string is spoken; otherwise the word's own audio is played
        /// through Play.
        /// </summary>
        private void PlayQuestionAudio()
        {
            if (ReviewData.EToK)
            {
                if (!string.IsNullOrEmpty(questionEngAudioString))
                    Global.AudioPlayer.PlayEnglish(questionEngAudioString, 0);
            }
            else
                Global.AudioPlayer.Play(ReviewData.W, 0);
        }

        /// <summary>
        /// Plays nothing before the answer is revealed. After that it plays the opposite language
        /// to the question, and only when ShowQuestion stored a non-empty value for it.
        /// </summary>
        public void PlayAnswer()
        {
            if (AnswerShown)
            {
                if (ReviewData.EToK)
                {
                    if (!string.IsNullOrEmpty(jAudio))
                        Global.AudioPlayer.Play(ReviewData.W, 0);
                }
                else
                {
                    if (!string.IsNullOrEmpty(engAudio))
                        Global.AudioPlayer.PlayEnglish(engAudio, 0);
                }
            }
        }
    }

    /// <summary>
    /// Links a shown question control to its review data and its vertical position and opacity.
    /// TranslatedYLocation is not set by the constructor and starts at 0.
    /// </summary>
    public class ShownQuestionData
    {
        public HandsFreeQuestion Question;

        public ReviewData ReviewData;

        public double OriginalYLocation;

        public double TranslatedYLocation;

        public double Opacity;

        public ShownQuestionData(HandsFreeQuestion question, ReviewData reviewData, double originalYLocation, double opacity)
        {
            Question = question;
            ReviewData = reviewData;
            OriginalYLocation = originalYLocation;
            Opacity = opacity;
        }
    }

    public class ReviewData
    {
        /// <summary>
        /// The live progress record; backupProg holds the values it had when this object was built.
        /// </summary>
        public Prog prog;

        public Prog backupProg;

        public ProgType ProgType;

        public W W;

        public bool EToK;

        public HandsFreeQuestionStatus HandsFreeQuestionStatus;

        public string description;

        /// <summary>
        /// Copies the four CRAM, LEVEL, NEXTR and PASS fields for each of the ETOK, GRAM, KJTOKE
        /// and KTOE modes into a new Prog. That is sixteen assignments, and it runs before the word
        /// lookup, so the snapshot exists even if the lookup fails.
        /// </summary>
        private void BackupProg()
        {
            backupProg = new Prog();
            backupProg.ETOK_CRAM = prog.ETOK_CRAM;
            backupProg.ETOK_LEVEL = prog.ETOK_LEVEL;
            backupProg.ETOK_NEXTR = prog.ETOK_NEXTR;
            backupProg.ETOK_PASS = prog.ETOK_PASS;
            backupProg.GRAM_CRAM = prog.GRAM_CRAM;
            backupProg.GRAM_LEVEL = prog.GRAM_LEVEL;
            backupProg.GRAM_NEXTR = prog.GRAM_NEXTR;
            backupProg.GRAM_PASS = prog.GRAM_PASS;
            backupProg.KJTOKE_CRAM = prog.KJTOKE_CRAM;
            backupProg.KJTOKE_LEVEL = prog.KJTOKE_LEVEL;
            backupProg.KJTOKE_NEXTR = prog.KJTOKE_NEXTR;
            backupProg.KJTOKE_PASS = prog.KJTOKE_PASS;
            backupProg.KTOE_CRAM = prog.KTOE_CRAM;
            backupProg.KTOE_LEVEL = prog.KTOE_LEVEL;
            backupProg.KTOE_NEXTR = prog.KTOE_NEXTR;
            backupProg.KTOE_PASS = prog.KTOE_PASS;
        }

        /// <summary>
        /// Any exception in the try block is swallowed, so fields after the failing step keep their
        /// defaults. When the word is not found the message is logged, W.KJ then throws, and
        /// description stays null.
        /// </summary>
        public ReviewData(Prog prog, bool eToK, List<Prog> allProgs, List<W> allWords, bool isConj = false)
        {
            this.prog = prog;
            BackupProg();
            try
            {
                // isConj selects ProgType.japanese; otherwise ProgType.english.
                ProgType = isConj ? ProgType.japanese : ProgType.english;
                // Blocks on the async lookup so the constructor can finish with W already set.
                W = DB.GetWord(prog, allProgs, allWords).GetAwaiter().GetResult();
                EToK = eToK;
                if (W == null)
                    Console.WriteLine("!!!!!!!!!!!!! Word for prog with unid: " + prog.CLOUDUNID + " not found! !!!!!!!!!!!!!!!");
                description = W.KJ + ":" + W.K;
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Vocabulary variant: looks the word up by prog.id, and description falls back to an empty
        /// string when CLOUDUNID is null.
        /// </summary>
        public ReviewData(Prog prog, bool eToK)
        {
            this.prog = prog;
            BackupProg();
            try
            {
                ProgType = ProgType.voc;
                W = DB.GetWord(prog.id).GetAwaiter().GetResult();
                EToK = eToK;
                description = prog.CLOUDUNID ?? "";
            }
            catch (Exception) { }
        }
    }
}
