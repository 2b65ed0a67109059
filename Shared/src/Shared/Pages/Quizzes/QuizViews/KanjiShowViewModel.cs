/*
 * Drives a quiz step that shows a word for the user to memorize, plays its audio and links each
 * kanji in it to a readings page. The constructor subscribes to the global audio-finished event
 * and the quiz-close event, then posts J and E to the main thread. It also starts a delayed
 * auto-play and extracts the kanji on a background task. Play disables the OK button until
 * AudioFinished re-enables it. Tapping OK or closing the quiz detaches both handlers. The kanji
 * list feeds the reading button texts, the visibility flags and the per-button commands.
 */
using GalaSoft.MvvmLight;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls.Shapes;
using Shared.Helpers;
using Shared.Model;
using Shared.Model.SqlEntities;
using System.Windows.Input;

namespace Shared.Pages.Quizzes.QuizViews
{   
	public class KanjiShowViewModel : QuizViewModelBase
	{
		W w;
		IQuestionViewDelegate questionViewDelegate;
		string j;
		string e;

		public KanjiShowViewModel(IQuestionViewDelegate questionViewDelegate, W w)
		{
			this.questionViewDelegate = questionViewDelegate;
			this.w = w;
			// This global subscription keeps a reference to this instance until UnsubscribeEvents
			// runs.
			Global.AudioPlayer.audioFinished += AudioFinished;
			this.questionViewDelegate.QuizWillClose += QuestionViewDelegate_QuizWillClose;
			questionViewDelegate.SetInstructionText("Memorize this word...");

			MainThread.BeginInvokeOnMainThread(() =>
			{
				J = this.w.J;
				E = this.w.ENG;
			});

			// Auto-play waits 300 ms and is skipped entirely when the stored AUDIOSPEED setting is
			// zero or negative.
			Task.Run(async () =>
			{
				await Task.Delay(300);
				if (DB.GetSettings().AUDIOSPEED > 0)
				{
					Play();
				}
			});

			ShowReadingsButtons();
		}

		public Microsoft.Maui.Graphics.Color AffirmativeButtonColor => Theme.AffirmativeButtonColor;
		public Microsoft.Maui.Graphics.Color ButtonBackgroundColor => Theme.ButtonBackgroundColor;

		public string J { get => j; set => Set(ref j, value); }
		public string E { get => e; set => Set(ref e, value); }

		/// <summary>
		/// Falls back to an empty string, so the binding receives an empty string rather than null
		/// when SUBTYPE is null.
		/// </summary>
		public string SpecialNote
		{
			get
			{
				if (!String.IsNullOrEmpty(w.SUBTYPE))
				{
					return w.SUBTYPE;
				}
				return String.Empty;
			}
		}

		public bool IsSpecialNoteVisible => !String.IsNullOrEmpty(w.SUBTYPE);

		/// <summary>
		/// A new Command is built on each read. Handlers are detached before the answer is
		/// reported, so no later audio or close event reaches this instance.
		/// </summary>
		public ICommand OkButtonHit => new Command(() =>  
		{
			UnsubscribeEvents();
			questionViewDelegate.QuestionAnswered(true);
		});

		bool okButtonEnabled = true;
		public bool OKButtonEnabled
		{ 
			get => okButtonEnabled;
			set => Set(ref okButtonEnabled, value);
		}

		double playAndOkButtonOpacity = 1;
		public double PlayAndOkButtonOpacity
		{
			get => playAndOkButtonOpacity;
			set => Set(ref playAndOkButtonOpacity, value);
		}

		public ICommand PlayButtonHit => new Command(() => 
		{
			Play();
		});

		/// <summary>
		/// Blocks OK while audio plays. On iOS only, the play and OK buttons are also dimmed to
		/// half opacity, which AudioFinished restores to 1.
		/// </summary>
		private void Play()
		{
			OKButtonEnabled = false;
			if (Global.IsIOS)
			{
				PlayAndOkButtonOpacity = .5f;
			} 
			Global.Play(w); 
		} 

		void AudioFinished(object sender, EventArgs args)
		{
			OKButtonEnabled = true;
			
			if (Global.IsIOS)
			{
				PlayAndOkButtonOpacity = 1;
			}
		}

		void UnsubscribeEvents()
		{
			Global.AudioPlayer.audioFinished -= AudioFinished;
			questionViewDelegate.QuizWillClose -= QuestionViewDelegate_QuizWillClose;
		}
		
		/// <summary>
		/// Covers leaving the quiz without pressing OK, so the handlers are still removed.
		/// </summary>
		private void QuestionViewDelegate_QuizWillClose(object sender, EventArgs args)
		{
			UnsubscribeEvents();
		}

		#region Readings Buttons
		/// <summary>
		/// Strips kana from w.KJ and adds each remaining character to kanjis as its own string. For
		/// example, a KJ with two kanji and one kana gives two entries, sets Reading1 and Reading2
		/// texts, and shows the two-button layout.
		/// </summary>
		void ShowReadingsButtons()
		{
			Task.Run(() => 
			{
				KanaHelper.StringWithoutKanas(w.KJ).ToCharArray().ToList().ForEach(o => 
				{
					kanjis.Add(o.ToString());
				});

				// Button texts are assigned only when there are at least two kanji. With a single
				// kanji, no text is set and only OneReadingButtonVisible changes.
				if (kanjis.Count > 1)
				{
					MainThread.BeginInvokeOnMainThread(() =>
					{
						Reading1ButtonText = kanjis[0].ToString();
						Reading2ButtonText = kanjis[1].ToString();
					});
				}	
				if (kanjis.Count > 2)
				{
					MainThread.BeginInvokeOnMainThread(() => Reading3ButtonText = kanjis[2].ToString());
				}
				if (kanjis.Count > 3)
				{
					MainThread.BeginInvokeOnMainThread(() => Reading4ButtonText = kanjis[3].ToString());
				}
				if (kanjis.Count > 4)
				{
					MainThread.BeginInvokeOnMainThread(() => Reading5ButtonText = kanjis[4].ToString());
				}
				// Exactly one layout flag is raised for counts 1 to 5. A count of 0 or above 5
				// leaves every layout hidden.
				if (kanjis.Count == 1)
				{
					MainThread.BeginInvokeOnMainThread(() => OneReadingButtonVisible = true);
				}
				else if (kanjis.Count == 2)
				{
					MainThread.BeginInvokeOnMainThread(() => TwoReadingButtonsVisible = true);
				}
				else if (kanjis.Count == 3)
				{
					MainThread.BeginInvokeOnMainThread(() => ThreeReadingButtonsVisible = true);
				}
				else if (kanjis.Count == 4)
				{
					MainThread.BeginInvokeOnMainThread(() => FourReadingButtonsVisible = true);
				}
				else if (kanjis.Count == 5)
				{
					MainThread.BeginInvokeOnMainThread(() => FiveReadingButtonsVisible = true);
				}
			});
		}

		string reading1ButtonText;
		public string Reading1ButtonText { get => reading1ButtonText; set => Set(ref reading1ButtonText, value); }
		string reading2ButtonText;
		public string Reading2ButtonText { get => reading2ButtonText; set => Set(ref reading2ButtonText, value); }
		string reading3ButtonText;
		public string Reading3ButtonText { get => reading3ButtonText; set => Set(ref reading3ButtonText, value); }
		string reading4ButtonText;
		public string Reading4ButtonText { get => reading4ButtonText; set => Set(ref reading4ButtonText, value); }
		string reading5ButtonText;
		public string Reading5ButtonText { get => reading5ButtonText; set => Set(ref reading5ButtonText, value); }

		bool oneReadingButtonVisible;
		public bool OneReadingButtonVisible { get => oneReadingButtonVisible; set => Set(ref oneReadingButtonVisible, value); }

		bool twoReadingButtonsVisible;
		public bool TwoReadingButtonsVisible { get => twoReadingButtonsVisible; set => Set(ref twoReadingButtonsVisible, value); }
		
		bool threeReadingButtonsVisible;
		public bool ThreeReadingButtonsVisible { get => threeReadingButtonsVisible; set => Set(ref threeReadingButtonsVisible, value); }

		bool fourReadingButtonsVisible;
		public bool FourReadingButtonsVisible { get => fourReadingButtonsVisible; set => Set(ref fourReadingButtonsVisible, value); }

		bool fiveReadingButtonsVisible;
		public bool FiveReadingButtonsVisible { get => fiveReadingButtonsVisible; set => Set(ref fiveReadingButtonsVisible, value); }

		/// <summary>
		/// Filled once by the background task in ShowReadingsButtons. Each Nth command below opens
		/// the readings page for kanjis[N-1], and AllReadingsButtonHit also uses the first entry.
		/// </summary>
		List<string> kanjis = new List<string>();
		/// <summary>
		/// Passes a single kanji character to the delegate, which handles navigation to the
		/// readings page.
		/// </summary>
		void ShowReadingsForKanji(string kj)
		{
			questionViewDelegate.SegueToReadingsPage(kj);
		}

		public ICommand AllReadingsButtonHit => new Command(() =>  ShowReadingsForKanji(kanjis[0]));

		public ICommand OneReadingsButtonHit => new Command(() => ShowReadingsForKanji(kanjis[0]));

		public ICommand TwoReadingsButtonHit => new Command(() => ShowReadingsForKanji(kanjis[1]));

		public ICommand ThreeReadingsButtonHit => new Command(() => ShowReadingsForKanji(kanjis[2]));

		public ICommand FourReadingsButtonHit => new Command(() => ShowReadingsForKanji(kanjis[3]));

		public ICommand FiveReadingsButtonHit => new Command(() => ShowReadingsForKanji(kanjis[4])); 
		#endregion
	}
}
