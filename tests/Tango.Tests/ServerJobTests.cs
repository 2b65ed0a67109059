using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Builder;
using Shared;
using Shared.Model;
using Shared.Pages;
using Shared.Pages.Quizzes;
using Shared.Server;
using TangoServer;
using WebModels;
using static Tango.Tests.TangoApp;

namespace Tango.Tests
{
    // The jobs that go through the app's server, driven as the text screen drives them, with the server
    // stand-in started in this process. Settings a job is not about (and the purchase Cloud Backup asks for) are
    // set in the database as input. The tests stay on one thread (no await): the screen tells the app's background
    // work by the busy pool threads.
    [Collection("Tango app")]
    public class ServerJobTests : ServerStandInTests
    {
        /// <summary>
        /// PURCH1 is the purchase Cloud Backup asks for.
        /// </summary>
        const string Input = "UPDATE SETTINGS SET LVLDESCSHOWNCOUNT1 = 3, KANAQUESTIONCOUNT = 0, HANGULETOKANSWERFORMAT = 2, AUDIOSPEED = 0, PURCH1 = 1";

        [Fact]
        public void SendFeedbackRefusesTenCharactersStoresALongerMessageAndTheCommentsListShowsIt()
        {
            var app = Start();
            app.Tap("Level 1");
            app.Tap("gear.png");
            app.Tap("Send Feedback");
            app.Screen.Type(app.Find("entry"), "me@example.com");
            // "too short!" is exactly ten characters, and Send stays disabled for it.
            app.Screen.Type(app.Find("editor"), "too short!");
            Assert.Contains("button \"Send\" (disabled)", app.Render());

            app.Screen.Type(app.Find("editor"), "The audio is too quiet");
            app.Tap("button \"Send\"");
            app.WaitFor(s => s.Contains("== SettingsPage =="));
            // Sending runs in the background, so the server is polled until the comment arrives.
            var comment = Until(() => Wait(ServerHelper.GetComments()).FirstOrDefault(o => o.addr == "me@example.com"));
            Assert.Equal("[User Comment] - The audio is too quiet - [lesson summary not set]", comment.msg);

            // The ForMe comments list (LevelSelect's "Cm" button).
            var forMe = Start(AppType.ForMe);
            forMe.Tap("button \"Cm\"");
            var list = forMe.WaitFor(s => s.Contains("== CommentsList =="));
            // The list shows the newline inside the comment as the two characters \n.
            Assert.Contains("me@example.com\\n\\n[User Comment] - The audio is too quiet", list);
        }

        [Fact]
        public void CloudBackupConnectsTheAccountLinksASecondDeviceByItsIdAndResetClearsBothSides()
        {
            var a = Start();
            OpenCloudBackup(a);
            Assert.Contains("Google account not connected", a.Render());
            a.Tap("Connect Google Account");
            a.WaitFor(s => s.Contains("Data backed up to cloud"));
            string id = DB.GetSettings().SERVERUNIQUEID;
            Assert.Contains($"label \"{id}\"", a.Render());

            // Learned after the account is connected, so the two characters must reach the server
            // as well.
            Learn("가", "나");
            a.Screen.Back();
            a.Tap("Cloud Backup");
            // The wait for Server: 2 shows that the sync has happened, not only that the data was
            // stored locally.
            a.WaitFor(s => s.Contains("Local: 2") && s.Contains("Server: 2"));
            a.Tap("darkbackx.png");

            // A second device types the first one's unique ID: the progress comes down.
            var b = Start();
            OpenCloudBackup(b);
            b.Screen.Type(b.Find("entry"), id);
            b.Tap("Link other device");
            b.WaitFor(s => s.Contains("Local: 2") && s.Contains("Server: 2") && s.Contains($"label \"{id}\""));
            Assert.Equal(2, Wait(DB.GetLearnedProgs()).Count);

            b.Tap("Reset Data");
            b.Screen.Answer(true);
            b.WaitFor(s => s.Contains("== SettingsPage =="));
            Assert.Empty(Wait(DB.GetLearnedProgs()));
            // Resetting also forgets the unique ID, so the device is no longer linked.
            Assert.Equal("", DB.GetSettings().SERVERUNIQUEID);
            Assert.Null(Wait(ServerHelper.SyncProgress(id, new ProgSync())));   // the server no longer knows the user
        }

        [Fact]
        public void CloudBackupRefusesAShortUniqueIdAndADeclinedResetKeepsEverything()
        {
            var app = Start();
            OpenCloudBackup(app);
            // Four characters are refused as a unique ID, and the OK answer closes the alert.
            app.Screen.Type(app.Find("entry"), "abcd");
            app.Tap("Link other device");
            Assert.Contains("Enter a valid Unique ID", app.Render());
            app.Screen.Answer(true);
            Assert.True(string.IsNullOrEmpty(DB.GetSettings().SERVERUNIQUEID));

            string id = Wait(ServerHelper.GetUserIdWithGoogleAccountOrAdd("a@example.com"));
            app.Screen.Type(app.Find("entry"), id);
            app.Tap("Link other device");
            // Learned after the link, so the declined reset has local progress to keep.
            Learn("가");
            app.WaitFor(s => s.Contains("Reset Data"));
            app.Tap("Reset Data");
            app.Screen.Answer(false);
            Assert.Contains("== CloudBackupPage ==", app.Render());
            Assert.Single(Wait(DB.GetLearnedProgs()));
            Assert.Equal(id, DB.GetSettings().SERVERUNIQUEID);
            Assert.NotNull(Wait(ServerHelper.SyncProgress(id, new ProgSync())));
            app.Tap("darkbackx.png");
        }

        [Fact]
        public void ALessonReachesTheServerAsItEndsAndAReviewWhenItEnds()
        {
            var app = Start();
            string id = Wait(ServerHelper.GetUserIdWithGoogleAccountOrAdd("a@example.com"));
            Wait(DB.UpdateSettingToStringValue("SERVERUNIQUEID", id));   // as connecting the account sets it
            app.Tap("Level 1");
            app.Tap("\"가, 나, 사\"");
            // The first lesson opens with its hint, and Back closes it into the quiz.
            app.WaitFor(s => app.Page is HintWrapper);
            app.Screen.Back();
            string card = null;
            while (!(app.Page is LessonSelectPage))
            {
                // The card last tapped is kept so the same screen is never tapped twice; the loop
                // ends when the lesson list returns.
                card = app.WaitFor(s => app.Page is LessonSelectPage || (s.Contains("label \"OK\"") && s != card));
                if (app.Page is QuizPage)
                {
                    app.Tap("label \"OK\"");
                }
            }
            // The lesson list syncs once a minute: this comes from the end of the lesson.
            Until(() => Wait(ServerHelper.ProgressCount()) == 3 ? "" : null, 5000);

            var reviewStart = DateTime.Now;
            app.Tap("Review All");
            AnswerUntilTheQuizCloses(app, new Dictionary<string, string> { ["가"] = "ga", ["나"] = "na", ["사"] = "sa" });
            // All three characters must be modified after the review started, so a single answer
            // reaching the server is not enough.
            Until(() => Wait(ServerHelper.SyncProgress(id, new ProgSync())).Progs.All(o => o.LASTMODIFIED >= reviewStart) ? "" : null, 5000);
        }

        [Fact]
        public void AReviewLeftWithItsBackButtonSendsItsAnswersAtOnce()
        {
            var app = Start();
            string id = Wait(ServerHelper.GetUserIdWithGoogleAccountOrAdd("a@example.com"));
            Wait(DB.UpdateSettingToStringValue("SERVERUNIQUEID", id));
            Learn("가", "나", "사");
            app.Tap("Level 1");
            var reviewStart = DateTime.Now;
            app.TapWhenShown("Review All");
            // Only two questions are answered before leaving, so the quiz is still open when Back
            // is tapped.
            AnswerUntilTheQuizCloses(app, new Dictionary<string, string> { ["가"] = "ga", ["나"] = "na", ["사"] = "sa" }, 2);
            app.Tap("backx.png");
            Until(() => Wait(ServerHelper.SyncProgress(id, new ProgSync()))?.Progs.Any(o => o.LASTMODIFIED >= reviewStart) == true ? "" : null, 5000);
        }

        static TangoApp Start(AppType appType = AppType.Korean)
        {
            // A lesson list left open by an earlier test keeps this static set, and a new list would then never sync.
            Global.IsProgressRefreshLoopRunning = false;
            var app = new TangoApp(appType);
            // The settings are written after the app is created, so they reach the database the
            // app has opened.
            Wait(DB.ExecuteAsync(Input));
            return app;
        }

        // Pages opened from the gear are left with their own back button (the gear stays dead until then).
        static void OpenCloudBackup(TangoApp app)
        {
            app.Tap("Level 1");
            app.Tap("gear.png");
            app.Tap("Cloud Backup");
        }

        // What the end of a lesson does for these characters.
        static void Learn(params string[] characters)
        {
            foreach (var j in characters)
            {
                Wait(ProgressModel.InitializeProgressForK(Wait(DB.GetKana(j))));
            }
        }

        // Answers each multiple-choice question right (the characters and their romanisations, either way round), or the first few.
        static void AnswerUntilTheQuizCloses(TangoApp app, Dictionary<string, string> answers, int questions = int.MaxValue)
        {
            // Characters and romanisations must all differ, since ToDictionary throws on a
            // duplicate key.
            var both = answers.Concat(answers.Select(o => KeyValuePair.Create(o.Value, o.Key))).ToDictionary(o => o.Key, o => o.Value);
            string asked = null;
            // The default of int.MaxValue makes this run until the quiz closes.
            while (questions-- > 0)
            {
                // s != asked keeps the screen just answered from being taken as the next question.
                var screen = app.WaitFor(s => !(app.Page is QuizPage) || (s.Contains("Which of these is") && s != asked));
                if (!(app.Page is QuizPage))
                {
                    return;
                }
                var labels = Regex.Matches(screen, @"^\[(\d+)\] label ""(.*)""", RegexOptions.Multiline).Select(m => (N: int.Parse(m.Groups[1].Value), Text: m.Groups[2].Value)).ToList();
                int question = labels.FindIndex(o => o.Text == "Which of these is...") + 1;
                // The item after "Which of these is..." is the text asked, and only labels after
                // it are searched for the answer.
                app.Screen.Tap(labels.Skip(question + 1).First(o => o.Text == both[labels[question].Text]).N);
                asked = screen;
            }
        }
    }
}
