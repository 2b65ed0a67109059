using System.Net.Http.Json;
using System.Reflection;
using System.Runtime.Loader;
using Microsoft.AspNetCore.Builder;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Hosting;
using Newtonsoft.Json;
using Shared;
using Shared.Controls;
using Shared.Model;
using Shared.Model.ForMeLoader;
using Shared.Model.SqlEntities;
using Shared.Pages;
using Shared.Server;
using TangoServer;
using WebModels;
using static Tango.Tests.TangoApp;

namespace Tango.Tests
{
    // The ForMe tools: the ForMe and utility bars, Load, the super review, the hands-free
    // review and the comments list, driven as the text screen drives them from the ForMe app's level screen, with the
    // server stand-in started in this process and its data put in first. The course comes from the server through
    // Load; the review state of its items (what is due) is set in the database as input.
    [Collection("Tango app")]
    public class ForMeReviewTests : ServerStandInTests
    {
        [Fact]
        public void TheForMeAppShowsTheForMeAndUtilityBarsAndTheOtherAppsDoNot()
        {
            var forMe = new TangoApp(AppType.ForMe).Render();
            foreach (var button in new[] { "Review", "Hands Free", "Auto Parser", "Load", "C", "Cm", "1", "6" })
            {
                Assert.Contains($"button \"{button}\"", forMe);
            }

            var korean = new TangoApp(AppType.Korean).Render();
            Assert.DoesNotContain("button \"Review\"", korean);
            Assert.DoesNotContain("button \"Cm\"", korean);
        }

        [Fact]
        public void LoadReplacesTheCourseWithTheServersWordsAndSentencesInStepOrderAndTheLevelScreenShowsThem()
        {
            var app = StartForMe();
            // This old row must be gone after Load (four words, not five): Load replaces the
            // course instead of adding to it.
            Wait(DB.ExecuteAsync("INSERT INTO W(G, J, KJ, K, ENG, PROG) VALUES(9, 'old', '', 'old', 'old word', 9)"));
            Post("autoparser/words", new[]
            {
                new AutoParser_Word { StepID = 1, J = "食[た]べる", Eng = "to eat", AudioFile = "taberu.mp3" },
                new AutoParser_Word { StepID = 3, J = "みず", Eng = "water", AudioFile = "mizu.mp3" }
            });
            Post("autoparser/sents", new[]
            {
                new AutoParser_ParsedSent { StepID = 2, Js = "水[みず]を_飲[の]む", Engs = "drink_ water", DeepEng = "", AudioFile = "s1.mp3" },
                new AutoParser_ParsedSent { StepID = 4, Js = "パンを食[た]べた", Engs = "ate_bread", DeepEng = "I ate the baker's bread", AudioFile = "s2.mp3" }
            });

            app.Tap("button \"Load\"");
            // Load works in the background, so this polls. It also waits for prog 4, because the
            // words can be stored before their progs.
            var words = Until(() => { var w = Wait(DB.GetWords()); return w.Count == 4 && Wait(DB.GetProg(4)) != null ? w : null; });
            // The CLOUDUNID is the written form without the bracketed readings, then '|', then the
            // reading. For example 食[た]べる gives 食べる|たべる, and みず has nothing before the '|'.
            // Underscores are dropped from sentences, and a non-empty DeepEng replaces Engs.
            Assert.Equal(new[] { "1 食べる|たべる to eat taberu.mp3", "2 水を飲む|みずをのむ drink water s1.mp3", "3 |みず water mizu.mp3", "4 パンを食べた|パンをたべた I ate the baker's bread s2.mp3" },
                words.OrderBy(o => o.PROG).Select(o => $"{o.PROG} {Wait(DB.GetProg(o.PROG)).CLOUDUNID} {o.ENG} {o.AUDIOFILE}"));

            // The level screen lists its levels when it opens: the next start shows the loaded one, which opens.
            var again = new TangoApp(AppType.ForMe, app.DataFolder);
            Assert.Contains("\"TITLE\" \"DETAIL\"", again.Render());
            Assert.Equal(4, Wait(DB.GetProgs()).Count);
            again.Tap("(LevelViewRow)");
            again.WaitFor(s => s.Contains("== LevelDescriptionView =="));
        }

        [Fact]
        public void SuperReviewAsksTheDueItemShowsItsAnswerWithAudioReschedulesItByTheGradeAndSyncs()
        {
            var app = LoadCourse();
            // The device is linked to this user so that its syncs and the check below use the same
            // server user.
            string userId = Wait(ServerHelper.GetUserIdWithGoogleAccountOrAdd("author@example.com"));
            Wait(DB.UpdateSettingToStringValue("SERVERUNIQUEID", userId));
            Review(2, passedMinutesAgo: 60);
            using var audio = new AudioLines();

            app.Tap("button \"Review\"");
            var asked = app.WaitFor(s => s.Contains("button \"Show\""));
            Assert.Contains("label \"pastDue: = 1\"", asked);
            Assert.Contains("label \"drink water\"", asked);
            app.Tap("button \"Show\"");
            Assert.Contains("label \"水を飲む\"", app.WaitFor(s => s.Contains("button \"30m\"")));
            // The super review plays the item's AudioFile with _F.mp3 appended; hands-free appends
            // _M.mp3 instead.
            Assert.Equal(new[] { "s1.mp3_F.mp3" }, audio.Files);

            app.Tap("button \"30m\"");
            // The window allows 30 to 37.5 minutes (30 plus a quarter), with a little slack at
            // both ends.
            Assert.InRange(MinutesToNextReview(2), 29.9, 37.6);
            Assert.Contains("label \"to eat\"", app.WaitFor(s => s.Contains("notLearned: 3")));

            // Every second question syncs: the grade reaches the server.
            app.Tap("button \"Show\"");
            app.WaitFor(s => s.Contains("button \"3x\""));
            app.Tap("button \"3x\"");
            // A sync with ServerSyncVersion 0 and no rows gets back every row the server holds for
            // the user. The app syncs in the background, so this polls until item 2's row arrives
            // with ETOK_LEVEL 1.
            var row = Until(() => Wait(ServerHelper.SyncProgress(userId, new ProgSync { Progs = new List<ProgSyncRow>() }))?.Progs
                .FirstOrDefault(o => o.CLOUDUNID == "水を飲む|みずをのむ" && o.ETOK_LEVEL == 1));
            // Data holds the Prog serialized as JSON, so the server's next review time can be
            // compared with the database's.
            Assert.Equal(Wait(DB.GetProg(2)).ETOK_NEXTR, JsonConvert.DeserializeObject<Prog>(row.Data).ETOK_NEXTR);
        }

        [Fact]
        public void HandsFreeStartsPausesPlaysTheAnswerAfterTheQuestionAndAnUndoneGradeLeavesTheItem()
        {
            var app = LoadCourse();
            using var audio = new AudioLines();
            // A 2.5 s question leaves time to tap Pause before the answer comes.
            using var fast = new FastHandsFree(questionMs: 2500);

            app.Tap("button \"Hands Free\"");
            app.Tap("label \"Start\"");
            var asked = app.Render();
            Assert.Contains("label \"Pause\"", asked);
            Assert.Contains("label \"to eat\"", asked);
            Assert.DoesNotContain("label \"食べる\"", asked);
            // The question is in English, so nothing has played yet.
            Assert.Empty(audio.Files);
            app.Tap("label \"Pause\"");

            // The English question is silent; after it the answer is shown and played, then the pause holds.
            var answered = AnswerPlayed(app, audio, 1);
            Assert.Equal(new[] { "taberu.mp3_M.mp3" }, audio.Files);
            Assert.Contains("label \"食べる\"", answered);
            Assert.Contains("label \"Resume\"", answered);
            // While paused, no further question comes.
            Assert.Single(Descendants(app.Page).OfType<HandsFreeQuestion>());

            // ∞ tapped twice is undone: when the question leaves the screen for the next one, the item is as it was.
            var before = Wait(DB.GetProg(1));
            app.Tap("button \"∞\"");
            app.Tap("button \"∞\"");
            app.Tap("label \"Resume\"");
            app.Tap("label \"Pause\"");
            Assert.Single(Descendants(app.Page).OfType<HandsFreeQuestion>());
            Assert.Equal(before.ETOK_NEXTR, Wait(DB.GetProg(1)).ETOK_NEXTR);
            AnswerPlayed(app, audio, 2);
        }

        [Fact]
        public void HandsFreeGradesRescheduleTheItemWhenItsQuestionLeavesTheScreen()
        {
            var app = LoadCourse(new AutoParser_Word { StepID = 5, J = "本[ほん]", Eng = "book", AudioFile = "hon.mp3" });
            // Every item is pushed to tomorrow, so only the item that Review makes due is asked.
            Wait(DB.ExecuteAsync($"UPDATE PROG SET ETOK_NEXTR = {DateTime.Now.AddDays(1).Ticks}"));
            using var audio = new AudioLines();
            using var fast = new FastHandsFree(questionMs: 300);
            app.Tap("button \"Hands Free\"");

            // One item falls due at a time; each question gets a grade and gives way to the next item's question.
            var grades = new[] { "30m", "12h", "∞", "1m", "⟳" };
            // The loop runs once more than there are grades. The sixth question pushes item 5's
            // question off the screen, and only then does item 5's grade take effect.
            for (int id = 1; id <= grades.Length + 1; id++)
            {
                if (id <= grades.Length)
                {
                    Review(id, passedMinutesAgo: 10);
                }
                StartAndPause(app);
                AnswerPlayed(app, audio, id);
                if (id <= grades.Length)
                {
                    app.Tap($"button \"{grades[id - 1]}\"");
                }
            }

            // Got wrong: a tenth of the last interval (9 minutes) from now; didn't hear: still due.
            Assert.InRange(MinutesToNextReview(1), 29.9, 37.6);
            // 12h allows 720 to 900 minutes, and ∞ allows 1,500,000 to 1,875,000 minutes: each is
            // the grade's time plus up to a quarter.
            Assert.InRange(MinutesToNextReview(2), 719.9, 900.1);
            Assert.InRange(MinutesToNextReview(3), 1499999.0, 1875001.0);
            Assert.InRange(MinutesToNextReview(4), 0.7, 0.9);
            Assert.InRange(MinutesToNextReview(5), -1.5, -0.99);
        }

        // The ForMe app with the course Load makes of the server's words and sentence (prog ids 1, 2, ... in step order).
        TangoApp LoadCourse(params AutoParser_Word[] more)
        {
            var app = StartForMe();
            Post("autoparser/words", new[]
            {
                new AutoParser_Word { StepID = 1, J = "食[た]べる", Eng = "to eat", AudioFile = "taberu.mp3" },
                new AutoParser_Word { StepID = 3, J = "みず", Eng = "water", AudioFile = "mizu.mp3" },
                new AutoParser_Word { StepID = 4, J = "パン", Eng = "bread", AudioFile = "pan.mp3" }
            }.Concat(more));
            Post("autoparser/sents", new[] { new AutoParser_ParsedSent { StepID = 2, Js = "水[みず]を_飲[の]む", Engs = "drink_ water", AudioFile = "s1.mp3" } });
            app.Tap("button \"Load\"");
            // This waits for the last word and its prog, because Load stores them in the
            // background.
            Until(() => Wait(DB.GetWords()).Count == 4 + more.Length && Wait(DB.GetProg(4 + more.Length)) != null ? "" : null);
            return app;
        }

        // A new process starts the Loader's prog counter afresh (TangoApp resets Global and DB): put back the value a
        // fresh load of its assembly starts with.
        static TangoApp StartForMe()
        {
            // A collectible context loads a second copy of the assembly, whose static initializer
            // runs afresh. Only its progId is read, and then it is unloaded.
            var context = new AssemblyLoadContext(null, isCollectible: true);
            var fresh = context.LoadFromAssemblyPath(typeof(Loader).Assembly.Location).GetType(typeof(Loader).FullName);
            // progId is a private static field found by name: if it is renamed, GetField gives
            // null and this line throws.
            typeof(Loader).GetField("progId", BindingFlags.NonPublic | BindingFlags.Static)
                .SetValue(null, fresh.GetField("progId", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null));
            context.Unload();
            return new TangoApp(AppType.ForMe);
        }

        // The item was reviewed both ways some minutes ago; English to Japanese fell due a minute ago, the other way is due tomorrow.
        static void Review(int progId, double passedMinutesAgo)
        {
            var prog = Wait(DB.GetProg(progId));
            prog.ETOK_LEVEL = 2;
            prog.ETOK_PASS = DateTime.Now.AddMinutes(-passedMinutesAgo);
            prog.ETOK_NEXTR = DateTime.Now.AddMinutes(-1);
            prog.KTOE_LEVEL = 2;
            prog.KTOE_PASS = prog.ETOK_PASS;
            prog.KTOE_NEXTR = DateTime.Now.AddDays(1);
            Wait(DB.UpdateAsync(prog));
        }

        // Start (or Resume) and Pause pressed in one turn of the UI thread: the question comes and no other follows it
        // (the screen's taps wait for background work to settle, which can outlast the pause before the answer). The
        // quiz adds a start button each time it is given a new size: the last one is the one it labels.
        static void StartAndPause(TangoApp app)
        {
            var button = Descendants(app.Page).OfType<MyButton>().Last();
            UiLoop.Invoke(() =>
            {
                // The same button starts the quiz and then pauses it.
                button.DoneCommand.Execute(null);
                button.DoneCommand.Execute(null);
            });
        }

        // Waits until the question's answer has played and its question is over (the pause after the answer).
        static string AnswerPlayed(TangoApp app, AudioLines audio, int answersPlayed)
        {
            // This gives up after 10 s and reports the files played so far and the screen.
            Until(() => audio.Files.Count == answersPlayed ? audio : null, 10000, () => string.Join(",", audio.Files) + "\n" + app.Render());
            // This waits out the pause after the answer (AnswerMs), plus 300 ms of slack.
            Thread.Sleep(FastHandsFree.AnswerMs + 300);
            return app.Render();
        }

        static double MinutesToNextReview(int progId) => (Wait(DB.GetProg(progId)).ETOK_NEXTR - DateTime.Now).TotalMinutes;

        void Post(string path, object body)
        {
            using var http = new HttpClient();
            // The request blocks until the answer comes, and any status that is not a success
            // fails the test. TrimEnd keeps the URL to a single slash.
            Assert.True(http.PostAsJsonAsync(ServerHelper.ServerUrl.TrimEnd('/') + "/" + path, body).GetAwaiter().GetResult().IsSuccessStatusCode);
        }

        /// <summary>
        /// Depth first, and e itself comes first.
        /// </summary>
        static IEnumerable<Microsoft.Maui.Controls.Element> Descendants(Microsoft.Maui.Controls.Element e) => new[] { e }.Concat(e.LogicalChildren.SelectMany(Descendants));

        // The audio files the MediaPlayer stand-in "plays" ([audio] lines on standard output) while this is open.
        sealed class AudioLines : TextWriter, IDisposable
        {
            readonly TextWriter original = Console.Out;
            readonly List<string> files = new List<string>();

            public AudioLines() => Console.SetOut(this);

            public override System.Text.Encoding Encoding => original.Encoding;

            /// <summary>
            /// This returns a copy taken under the lock, because lines can still be written from
            /// other threads while the caller reads it.
            /// </summary>
            public List<string> Files { get { lock (files) { return files.ToList(); } } }

            public override void WriteLine(string value)
            {
                // 19 is the length of "[audio] AudioFiles/", so only the file name is kept. For
                // example "[audio] AudioFiles/s1.mp3_F.mp3" gives s1.mp3_F.mp3.
                if (value != null && value.StartsWith("[audio] AudioFiles/"))
                {
                    lock (files) { files.Add(value.Substring(19).Replace(" (not in package)", "")); }
                }
                // Every line still reaches the real output, whether it is an audio line or not.
                original.WriteLine(value);
            }

            protected override void Dispose(bool disposing) => Console.SetOut(original);
        }

        // A short phone, where a question leaves the screen when the next one comes, and the pauses after a question
        // and after its answer cut short (the tests wait them out), put back when disposed.
        sealed class FastHandsFree : IDisposable
        {
            public const int AnswerMs = 100;
            static readonly string[] Waits = { "Milli_Seconds_Base_Wait_After_Question", "Milli_Seconds_Per_Mora_Wait_After_EToK_Question",
                "Milli_Seconds_Per_Mora_Wait_After_KTOE_Question", "Milli_Seconds_Base_Wait_After_Answer", "Milli_Seconds_Per_Mora_Wait_After_Answer" };
            /// <summary>
            /// The height is read before the constructor changes it, so Dispose can put it back.
            /// </summary>
            readonly double height = HostSettings.ScreenHeight;
            readonly Dictionary<string, object> saved = new Dictionary<string, object>();

            public FastHandsFree(int questionMs)
            {
                HostSettings.ScreenHeight = 420;
                foreach (var name in Waits)
                {
                    var field = Field(name);
                    saved[name] = field.GetValue(null);
                    // The base waits get the given times and every per-mora wait becomes 0. A
                    // question then lasts questionMs and an answer's pause lasts AnswerMs (100
                    // ms), whatever the item's length.
                    field.SetValue(null, name.Contains("Question") ? (name.Contains("Base") ? questionMs : 0) : (name.Contains("Base") ? AnswerMs : 0));
                }
            }

            /// <summary>
            /// These are private static fields found by name: a renamed field gives null here, and
            /// the constructor then throws.
            /// </summary>
            static FieldInfo Field(string name) => typeof(HandsFreeQuestionViewModel).GetField(name, BindingFlags.NonPublic | BindingFlags.Static);

            public void Dispose()
            {
                HostSettings.ScreenHeight = height;
                foreach (var name in Waits)
                {
                    Field(name).SetValue(null, saved[name]);
                }
            }
        }
    }
}
