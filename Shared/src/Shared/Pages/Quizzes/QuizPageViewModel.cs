/*
 * Drives one quiz screen: each constructor picks a quiz model for a cram lesson, a review or a
 * custom review, and subscribes to its QuizDone event. The model calls back into this view model
 * to update the bound instruction text, question view and completion percentage, and asks it to
 * push hint pages. When the quiz finishes, QuizDone records cram-lesson progress, starts a server
 * sync, lets the model run its closing code and pops the page. Stroke reminder and hint overlay
 * visibility are bound flags toggled by events and commands.
 */
using System.Windows.Input;
using Microsoft.Maui.ApplicationModel;
using Shared.Model;
using Shared.Model.SqlEntities;
using Shared.Server;

namespace Shared.Pages.Quizzes;
public class QuizPageViewModel : ViewModel
{
    /// <summary>
    /// Set only by the cram-lesson constructor; review constructors leave it null, so QuizDone can
    /// tell the two apart.
    /// </summary>
    Shared.Model.SqlEntities.G? g;
    LevelSelectPage levelSelectPage;
    bool isCramLesson = false;
    /// <summary>
    /// Stays null when the cram constructor matches none of its branches;
    /// CodeToRunBeforePoppingView tolerates that with a null check.
    /// </summary>
    QuizModel quizModel;

    public QuizPageViewModel(INavigation navigation, Shared.Model.SqlEntities.G g) : base(navigation)
    {
        loggerViewDescription = "Cram lesson  g.id: " + g.id;
        // Must be set before GroupIsKanaLesson is called below, since that method returns false
        // whenever this flag is false.
        isCramLesson = true;

        Global.ActivityLogger.LogPageSegue(loggerViewDescription, "contructing 10");

        this.g = g;

        // The kanji model is keyed by g.pk, while the kana and n1 models are keyed by g.id.
        if (Global.IsKanji)
        {
            (quizModel = new KanjiCramQuizModel(this, g.pk)).QuizDone += QuizDone;
            Global.ActivityLogger.LogPageSegue(loggerViewDescription, "contructing 20");
        }
        else if (this.GroupIsKanaLesson(g))
        {
            (quizModel = new KanaCramQuizModel(this, g.id)).QuizDone += QuizDone;
            Global.ActivityLogger.LogPageSegue(loggerViewDescription, "contructing 30");
        }
        else if (g.gType == "n1")
        {
            (quizModel = new N1QuizModel(this, g.id)).QuizDone += QuizDone;
            Global.ActivityLogger.LogPageSegue(loggerViewDescription, "contructing 31");
        }


        // Only cram lessons subscribe to the stroke reminder event; review instances never show
        // it.
        Global.Singleton.StrokeReminderShouldBeShownEvent += StrokeReminderShouldBeShownEventFired;
    }

    public QuizPageViewModel(INavigation navigation, List<Prog> reviewProgs, bool reviewAllMode) : base(navigation)
    {
        loggerViewDescription = "Review review all: " + reviewAllMode;

        (quizModel = new ReviewQuizModel(this, reviewProgs, reviewAllMode)).QuizDone += QuizDone;
        Global.ActivityLogger.LogPageSegue(loggerViewDescription, "contructing 40");
    }

    public QuizPageViewModel(INavigation navigation, List<Prog> reviewProgs) : base(navigation)
    {
        loggerViewDescription = "Custom review";

        (quizModel = new ReviewQuizModel(this, reviewProgs, true)).QuizDone += QuizDone;
        Global.ActivityLogger.LogPageSegue(loggerViewDescription, "contructing 40");
    }

    int hintPK = -1;
    /// <summary>
    /// Returns at once: the hint lookup, optional half-second delay and page push all run on a
    /// background task. The push is marshalled to the main thread. If the lookup returns null, no
    /// page is pushed.
    /// </summary>
    public void ShowHint(int hintPK, bool useDelay= true)
    {
        this.hintPK = hintPK;
        Task.Run(async () =>
        {
            var hint = await DB.GetHint(hintPK);
            Global.ActivityLogger.LogPageSegue(loggerViewDescription, "showing hint: " + hint?.Title);

            if (hint != null)
            {
                // Pause to allow previous hint to leave screen if this is called in Ready Method of ViewModel being exited
                if (useDelay)
                    await Task.Delay(500).ConfigureAwait(false);
                
                

                MainThread.BeginInvokeOnMainThread(async ()=>
                {
                    if (Navigation != null)
                    {
                        await Navigation.PushAsync(new HintWrapper(hintPK), false).ConfigureAwait(false);
                        Global.ActivityLogger.LogPageSegue(loggerViewDescription, "hint showed: " + hint.Title);

                    }
                });
            }
        });
    }

    private string instructionText;
    public string InstructionText
    {
        get => instructionText;
        set => this.Set(ref instructionText, value);
    }

    private View questionAnswerView;
    public View QuestionAnswerView
    {
        get => questionAnswerView;
        set => this.Set(ref questionAnswerView, value);
    }

   
    private double completionPercentage;
    public double CompletionPercentage
    {
        get => completionPercentage;
        set => this.Set(ref completionPercentage, value);
    }

    
    /// <summary>
    /// Runs on a background task so the database and network calls stay off the caller's thread.
    /// Progress is initialized before the sync starts so that the sync can include it, and the
    /// model's closing code runs before the page is popped.
    /// </summary>
    public void QuizDone(object sender, EventArgs args)
    {
        Global.ActivityLogger.LogPageSegue(loggerViewDescription, "quiz done");

        Task.Run(async () =>
        {


            // quizzes are used by DefinitionPage and vocabulary pages, so if g is null
            // that is the quizmodel was
            // initialized from a review or some other way
            // and therefore we don't want to assume this vm was initialized for a Vocab lesson
            if (isCramLesson && g != null)
            {
                ProgressModel.InitializeProgressForGroup(g);


                if (Global.LogLessonCompletions)
                {
                    //fireandforget
                    ServerHelper.SendCommentFireAndForget("lesson completed", "gID: " + g.id);
                }
                // For Korean, group ids 1 and 25 are reported as "Lesson 1" and "Lesson 2" on the
                // purchase-path log.
                if (Global.IsKorean && g.id == 1 && Global.LogFirstLoadToPurchPath)
                {
                    //fireandforget
                    ServerHelper.SendCommentFireAndForget("LogFirstLoadToPurchPath", "Lesson 1 complete");
                }

                if (Global.IsKorean && g.id == 25 && Global.LogFirstLoadToPurchPath)
                {
                    //fireandforget
                    ServerHelper.SendCommentFireAndForget("LogFirstLoadToPurchPath", "Lesson 2 complete");
                }
            }
            ServerProgressHelper.SyncFireAndForget(); // after the lesson's progress is written (it ran first and sent none of it)
            this.CodeToRunBeforePoppingView();
            this.PopView();
            
            

        });
    }

    

    private bool isStrokeReminderVisible;
    public bool IsStrokeReminderVisible
    {
        get => isStrokeReminderVisible;
        set => this.Set(ref isStrokeReminderVisible, value);
    }

    public ICommand StrokeReminderDone
    {
        // Each read of this property builds a new Command. Visibility is always set on the main
        // thread.
        get => new Command(() =>
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                IsStrokeReminderVisible = false;
            });
        });
    }

    /// <summary>
    /// The event may be raised off the UI thread, so the flag is set through the main thread.
    /// </summary>
    private void StrokeReminderShouldBeShownEventFired(object sender, EventArgs e)
    {
        MainThread.BeginInvokeOnMainThread(() =>
        {
            IsStrokeReminderVisible = true;
        });
    }

    bool hintViewVisible;
    public bool HintViewVisible
    {
        get => hintViewVisible;
        set => this.Set(ref hintViewVisible, value);
    }

    string hintTitle;
    public string HintTitle
    {
        get => hintTitle;
        set => this.Set(ref hintTitle, value);
    }

    string hintAudioFile;
    public string HintAudioFile
    {
        get => hintAudioFile;
        set => this.Set(ref hintAudioFile, value);
    }

    string hintData;
    public string HintData
    {
        get => hintData;
        set => this.Set(ref hintData, value);
    }

    /// <summary>
    /// Fixed at true; there is no setter and no change notification.
    /// </summary>
    public bool ShowBlurredBackground { get { return true; } }

    public ICommand HintDone
    {
        get => new Command(() =>
        {
            HintViewVisible = false;
        });
    }


    public override void CodeToRunBeforePoppingView()
    {
        quizModel?.RunCodeBeforeQuizIsClosedViaBackButton();
    }

    /// <summary>
    /// Blocks the calling thread until the kana query finishes. It returns true only for a cram
    /// lesson whose group id has at least one kana row. For example, an empty result gives false,
    /// and the constructor then falls through to the n1 check.
    /// </summary>
    bool GroupIsKanaLesson(G g)
    {
        if (!isCramLesson)
            return false;

        return DB.GetKanas(g.id).GetAwaiter().GetResult().Any();
    }
}
