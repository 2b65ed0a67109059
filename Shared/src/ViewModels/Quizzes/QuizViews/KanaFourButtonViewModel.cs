/*
 * A view model for one kana quiz question, shown either as four answer buttons or as a keyboard
 * entry. The constructor fixes the question direction, text and fonts, then builds the four button
 * labels through GetTrickies, which combines three distractors with the correct answer. It also
 * subscribes to the quiz-close event and the shared audio player, and sets the instruction text
 * and visibility on the main thread. Every answer path goes through Answered. When audio speed is
 * above zero, Answered plays the kana first and reports to the delegate from AudioFinished;
 * otherwise it reports at once.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using GalaSoft.MvvmLight;
using System.Windows.Input;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Shared.Model.SqlEntities;
using Shared.Model;

namespace Shared.Pages.Quizzes.QuizViews
{
	public class KanaFourButtonViewModel : QuizViewModelBase
	{
		IQuestionViewDelegate questionViewDelegate;
		Random random;
		/// <summary>
		/// Reported to the delegate as the result. It starts true and is overwritten by each
		/// Answered call that gets past the audio guard.
		/// </summary>
		bool correctFirstTime = true;

		K k;
		bool isEToK;
		bool isCramming;
		string correctAnswer;
		List<K> allKanas;
		List<K> allLearnedKanas;
		bool playing;
		/// <summary>
		/// Set once audio playback starts for an answer. It blocks further Answered calls and lets
		/// AudioFinished know the audio it hears is for this question.
		/// </summary>
		bool waitingForAudioToFinish;
		string hitButtonText;
		string keyboardAnswerLabel;
		string subChars;
		bool highLightChars;
		bool keyBoardIsVisible;
		bool multiChoiceIsVisible;

		public KanaFourButtonViewModel (IQuestionViewDelegate questionViewDelegate, K k, bool isEToK, bool isCramming, List<K> allKanas, List<K> allLearnedKanas, QuizMode quizMode, bool showKeyboardHint)
		{
			this.allKanas = allKanas;
			this.allLearnedKanas = allLearnedKanas;
			this.isEToK = isEToK;
			this.isCramming = isCramming;
			this.k = k;
			this.questionViewDelegate = questionViewDelegate;

			random = new Random ();

			this.questionViewDelegate.QuizWillClose += QuestionViewDelegate_QuizWillClose;

			// With isEToK the English side is the question and the kana is the answer; otherwise
			// the two are swapped.
			QuestionText = isEToK ? k.E : k.J;

			correctAnswer = isEToK ? k.J : k.E;

			QuestionFont = isEToK ? Global.EnglishFont : Global.KanaFont;
			ButtonFont = isEToK ? Global.KanaFont : Global.EnglishFont;

			CorrectText = correctAnswer;

			// Must run after correctAnswer is set, because GetTrickies inserts correctAnswer into
			// the list.
			SetTrickies ();

			Global.AudioPlayer.audioFinished += AudioFinished;

			// Visibility is only changed for the KanaEToK and KanaKeyboard modes when isEToK is
			// true. The kana-to-English direction always uses the multiple-choice view.
			MainThread.BeginInvokeOnMainThread (() => {
				if (isEToK) {
					if (quizMode == QuizMode.KanaEToK) {
						questionViewDelegate.SetInstructionText ("Which of these is...");
						MultiChoiceIsVisible = true;
						KeyBoardIsVisible = false;
					} else if (quizMode == QuizMode.KanaKeyboard) {
						questionViewDelegate.SetInstructionText ("Type this character...");
						MultiChoiceIsVisible = false;
						KeyBoardIsVisible = true;
						HighLightChars = showKeyboardHint;
						SubChars = k.SUBCHARS;
					}
				} else {
					questionViewDelegate.SetInstructionText ("Which of these is...");
					MultiChoiceIsVisible = true;
					KeyBoardIsVisible = false;
				}
			});
		}

		/// <summary>
		/// Assumes GetTrickies returns at least four entries: three distractors plus the correct
		/// answer.
		/// </summary>
		void SetTrickies ()
		{
			List<string> trickies = GetTrickies ();

			Button1Text = trickies [0];
			Button2Text = trickies [1];
			Button3Text = trickies [2];
			Button4Text = trickies [3];
		}

		/// <summary>
		/// Waits 500 ms before reporting and unsubscribes first, so a later audio event cannot
		/// report the same question twice.
		/// </summary>
		protected void AudioFinished (object sender, EventArgs args)
		{
			if (waitingForAudioToFinish) {
				Task.Run (async () => {
					await Task.Delay (500).ConfigureAwait (false);
					Global.AudioPlayer.audioFinished -= AudioFinished;
					questionViewDelegate.QuestionAnswered (correctFirstTime);
				});
			}
		}

		/// <summary>
		/// Later calls are ignored once audio is pending, so repeated taps during playback cannot
		/// answer twice.
		/// </summary>
		void Answered (bool correctFirstTime)
		{
			if (waitingForAudioToFinish) {
				return;
			}

			this.correctFirstTime = correctFirstTime;

			// if the defaults say play audio first, then wait on the audio.
			if (DB.GetSettings ().AUDIOSPEED > 0) {
				waitingForAudioToFinish = true;
				Global.Play (k);
				return;
			}

			// else just answer
			questionViewDelegate.QuestionAnswered (correctFirstTime);
		}

		public string HitButtonText {
			get {
				return hitButtonText;
			}
			set {
				Set (ref hitButtonText, value);
			}
		}

		/// <summary>
		/// A new Command is created on each get. It only moves on when the typed text equals k.J. A
		/// wrong key just updates the label and gives no wrong-answer result.
		/// </summary>
		public ICommand KeyboardButtonHit {
			get {
				return new Command (() => {
					Task.Run (() => {
						MainThread.BeginInvokeOnMainThread (() => {
							// Setting a blank before the real value makes the bound label see a
							// change even when the same key is hit twice in a row.
							KeyboardAnswerLabel = " ";
							KeyboardAnswerLabel = HitButtonText;

							KeyboardAnswerLabel = " ";
							KeyboardAnswerLabel = HitButtonText;

							if (k.J == HitButtonText) {
								Task.Run (async () => {
									// Hides the keyboard, then waits 500 ms before Answered. It
									// passes the current correctFirstTime field, which is true
									// unless an earlier Answered changed it.
									KeyBoardIsVisible = false;
									await Task.Delay (500).ConfigureAwait (false);
									Answered (correctFirstTime);
								});
							}
						});
					});
				});
			}
		}

		public string KeyboardAnswerLabel {
			get {
				return keyboardAnswerLabel;
			}
			set {
				Set (ref keyboardAnswerLabel, value);
			}
		}

		public string SubChars {
			get {
				return subChars;
			}
			set {
				Set (ref subChars, value);
			}
		}

		public bool HighLightChars {
			get {
				return highLightChars;
			}
			set {
				Set (ref highLightChars, value);
			}
		}

		public bool KeyBoardIsVisible {
			get {
				return keyBoardIsVisible;
			}
			set {
				Set (ref keyBoardIsVisible, value);
			}
		}

		public bool MultiChoiceIsVisible {
			get {
				return multiChoiceIsVisible;
			}
			set {
				Set (ref multiChoiceIsVisible, value);
			}
		}

		/// <summary>
		/// The picker reports correct or wrong through these two commands. Both funnel into
		/// Answered, so the audio rule applies to them too.
		/// </summary>
		public ICommand KanaFourButtonPickerDoneCorrect {
			get {
				return new Command (() => {
					Answered (true);
				});
			}
		}

		public ICommand KanaFourButtonPickerDoneWrong {
			get {
				return new Command (() => {
					Answered (false);
				});
			}
		}

		string questionText;

		public string QuestionText {
			get {
				return questionText;
			}
			set {
				Set (ref questionText, value);
			}
		}

		string correctText;

		public string CorrectText {
			get {
				return correctText;
			}
			set {
				Set (ref correctText, value);
			}
		}

		string button1Text;

		public string Button1Text {
			get {
				return button1Text;
			}
			set {
				Set (ref button1Text, value);
			}
		}

		string button2Text;

		public string Button2Text {
			get {
				return button2Text;
			}
			set {
				Set (ref button2Text, value);
			}
		}

		string button3Text;

		public string Button3Text {
			get {
				return button3Text;
			}
			set {
				Set (ref button3Text, value);
			}
		}

		string button4Text;

		public string Button4Text {
			get {
				return button4Text;
			}
			set {
				Set (ref button4Text, value);
			}
		}

		string questionFont;

		public string QuestionFont {
			get {
				return questionFont;
			}
			set {
				Set (ref questionFont, value);
			}
		}

		string buttonFont;

		public string ButtonFont {
			get {
				return buttonFont;
			}
			set {
				Set (ref buttonFont, value);
			}
		}

		/// <summary>
		/// Distractors are chosen in this order: similar kana, then fixed fallback lists (used only
		/// when the answer itself is on that list), then random learned kana, then any kana.
		/// </summary>
		List<string> GetTrickies ()
		{
			var returnList = new List<string> ();

			// first we need to find some options that share the ishira
			List<K> options = new List<K> ();

			if (isCramming) {
				// When cramming, the candidates are every kana in k's group except k. The ISHIRA
				// and length filters are not applied here.
				G currentGroup = DB.GetGroupWithPk (k.G).GetAwaiter ().GetResult ();
				options = DB.GetKanas (k.G).GetAwaiter ().GetResult ().Where (o => o.E != k.E && o.J != k.J)
				.ToList ();
			} else {
				options = allLearnedKanas
					.Where (o => o.E != k.E && o.J != k.J)
					.ToList ();

				// only use kanas with the same ishira
				options = options.Where (o => o.ISHIRA == k.ISHIRA).ToList ();

				// if this is the E->J,  then make V sure the answers are the same length - remove all chars that are not the same length as the right one
				if (isEToK) {
					// The length filter runs on whichever side is shown on the buttons, so the
					// length of a label does not give the answer away.
					options = options.Where (o => o.J.Length == k.J.Length).ToList ();
				} else {
					options = options.Where (o => o.E.Length == k.E.Length).ToList ();
				}
			}

			List<string> stringList = isEToK ? options.Select (o => o.J).ToList () : options.Select (o => o.E).ToList ();
			// Ordering by fresh Guids shuffles the candidates, and then up to three are kept.
			returnList = stringList.OrderBy (o => Guid.NewGuid ()).ToList ().Take (3).ToList ();

			// see if we need 1 more kana
			int trials = 0;
			// Example: k.J is "か" and only one distractor was found. Each pass removes "か" and any
			// label already chosen from the list, then adds one at random, so two passes fill the
			// list. If k.J is not on the list, all ten trials pass and nothing is added.
			while ((returnList.Count < 3 && isEToK) && trials < 10) {
				// first test Japanese
				List<string> suffixes = new List<string> ();

				if (!Global.IsKorean) {
					suffixes = new List<string> () { "あ", "い", "う", "え", "お", "か", "き", "く", "け", "こ" };
				} else {
					suffixes = new List<string> () { "가", "나", "다", "라", "마", "바", "사" };
				}
				if (suffixes.Contains (k.J)) {
					suffixes = suffixes.Where (o => k.J.Equals (o) == false).ToList ();
					suffixes = suffixes.Where (o => returnList.Contains (o) == false).ToList ();

					string oneMore = suffixes [random.Next (suffixes.Count)];
					returnList.Add (oneMore);
				}

				trials++;
			}

			trials = 0;
			while ((returnList.Count < 3 && !isEToK) && trials < 10) {
				// then try English 
				List<string> suffixes = new List<string> ();

				if (!Global.IsKorean) {
					suffixes = new List<string> () { "a", "i", "u", "e", "o", "ka", "ki", "ku", "ke", "ko" };
				} else {
					suffixes = new List<string> () { "kah", "nnah", "dtah", "rlah", "mah", "bpah", "sah" };
				}
				if (suffixes.Contains (k.E)) {
					suffixes = suffixes.Where (o => k.E.Equals (o) == false).ToList ();
					suffixes = suffixes.Where (o => returnList.Contains (o) == false).ToList ();

					string oneMore = suffixes [random.Next (suffixes.Count)];
					returnList.Add (oneMore);
				}

				trials++;
			}

			// Learned kana are tried first. If that returns null, the search widens to all kana.
			while (returnList.Count < 3) {
				// not enough kanas with the same ishira.  use any other kanas

				string randomAlternative = GetRandomTricky (true, isEToK, returnList);

				if (randomAlternative == null) {
					randomAlternative = GetRandomTricky (false, isEToK, returnList);
				}

				// random.Next(Count) gives a position before the last entry, or 0 when the list is
				// empty, which keeps the added distractor mixed among the others.
				returnList.Insert (random.Next (returnList.Count), randomAlternative);
			}
			// The list now holds three distractors. Admin mode always puts the correct answer last
			// (Button4); otherwise it goes at a random index from 0 to 3.
			if (DB.GetSettings ().ADMINMODE == 1) {
				returnList.Insert (3, correctAnswer);
			} else {
				returnList.Insert (random.Next (4), correctAnswer);
			}
			return returnList;
		}

		/// <summary>
		/// Leaves out k itself and any kana whose E or J is already a label. Candidates always need
		/// the same English length as k, whatever the direction. Returns null when nothing
		/// qualifies.
		/// </summary>
		string GetRandomTricky (bool learnedKanasOnly, bool kanaAnswer, List<string> currentList)
		{
			var source = learnedKanasOnly ? allLearnedKanas : allKanas;

			var randomOptions = source.Where (o => 
				o.E != k.E && 
				o.J != k.J && 
				!currentList.Any (oo => o.E == oo || o.J == oo) && 
				o.E.Length == k.E.Length).ToList ();

			if (randomOptions == null || randomOptions.Count == 0) {
				return null;
			}

			K thisOption = randomOptions [random.Next (randomOptions.Count)];
			if (!kanaAnswer) {
				return thisOption.E;
			}
			return thisOption.J;
		}

		/// <summary>
		/// Detaches both handlers so the shared audio player and the delegate no longer call into
		/// this view model once the quiz closes.
		/// </summary>
		void UnsubscribeEvents ()
		{
			Global.AudioPlayer.audioFinished -= AudioFinished;
			questionViewDelegate.QuizWillClose -= QuestionViewDelegate_QuizWillClose;
		}

		void QuestionViewDelegate_QuizWillClose (object sender, EventArgs args)
		{
			UnsubscribeEvents ();
		}
	}
}
