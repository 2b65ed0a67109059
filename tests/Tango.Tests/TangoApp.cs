using System.Reflection;
using System.Text.RegularExpressions;
using Korean;
using Microsoft.AspNetCore.Builder;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Hosting;
using Shared;
using Shared.Pages.Quizzes;
using Shared.Server;
using TangoServer;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tango.Tests
{
    // Starts the app as Program does, on a fresh data folder (or a given one), and drives it as the screen does.
    public sealed class TangoApp
    {
        public readonly string DataFolder;
        public readonly Screen Screen;

        public TangoApp(AppType appType = AppType.Korean, string dataFolder = null)
        {
            DataFolder = dataFolder ?? Directory.CreateTempSubdirectory("tango-app-").FullName;
            // Static: the next app started in this process reads from here.
            HostSettings.AppDataDirectory = DataFolder;
            // a new process starts with the gear free; the previous test's app may have left it taken
            typeof(Shared.ViewModel).GetField("isShowingSettings", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
            Screen = new Screen(Program.Start(appType));
            // Lets startup work settle before the first render.
            UiLoop.WaitIdle(300);
        }

        public string Render() => Screen.Render();

        public Page Page => Screen.CurrentPage;

        // The number of the first listed item whose line holds the text.
        public int Find(string text)
        {
            // Listed items render as "[n] text", and n is the number Screen.Tap takes.
            var match = Regex.Matches(Render(), @"^\s*\[(\d+)\](.*)$", RegexOptions.Multiline)
                .FirstOrDefault(m => m.Groups[2].Value.Contains(text));
            Assert.True(match != null, $"'{text}' is not on the screen:\n{Render()}");
            return int.Parse(match.Groups[1].Value);
        }

        public void Tap(string text) => Screen.Tap(Find(text));

        // Renders until the screen shows what the condition asks for (background work, timed steps).
        public string WaitFor(Func<string, bool> condition, int timeoutMs = 20000)
        {
            var clock = System.Diagnostics.Stopwatch.StartNew();
            while (true)
            {
                var screen = Render();
                if (condition(screen))
                {
                    return screen;
                }
                // Checked only after a render, so the condition gets at least one look even with a
                // zero timeout.
                Assert.True(clock.ElapsedMilliseconds < timeoutMs, "the screen did not come:\n" + screen);
                Thread.Sleep(50);
            }
        }

        // The question on the quiz page, or null where there is none.
        public View CurrentQuestion => (Page?.BindingContext as QuizPageViewModel)?.QuestionAnswerView;

        // The question on the quiz page, or null when the quiz has closed.
        public View WaitForQuestion()
        {
            WaitFor(s => !(Page is QuizPage) || CurrentQuestion != null);
            return CurrentQuestion;
        }

        // Until the quiz shows another question or closes (the next question may follow a short delay).
        public void WaitForNext(View answered) => WaitFor(s => !(Page is QuizPage) || CurrentQuestion != answered);

        public void TapWhenShown(string text)
        {
            WaitFor(s => s.Contains(text));
            Tap(text);
        }

        // The lines written to standard output while the action runs ([audio] from the player, [ad] from the ads stand-in).
        public static List<string> Printed(Action action)
        {
            var original = Console.Out;
            var captured = new StringWriter();
            // Synchronized because background work may write while the action runs.
            Console.SetOut(TextWriter.Synchronized(captured));
            try
            {
                action();
            }
            finally
            {
                Console.SetOut(original);
            }
            // Split on '\n' with '\r' trimmed, so both line endings give the same lines; a
            // trailing newline leaves an empty last line.
            return captured.ToString().Split('\n').Select(l => l.TrimEnd('\r')).ToList();
        }

        public static void Wait(Task task) => task.GetAwaiter().GetResult();

        public static T Wait<T>(Task<T> task) => task.GetAwaiter().GetResult();

        // Background work (a sync, a comment on its way): polls until the answer is there.
        public static T Until<T>(Func<T> answer, int timeoutMs = 10000, Func<string> explain = null) where T : class
        {
            var clock = System.Diagnostics.Stopwatch.StartNew();
            while (true)
            {
                var value = answer();
                if (value != null)
                {
                    return value;
                }
                // explain is optional, and without it the message ends with no detail.
                Assert.True(clock.ElapsedMilliseconds < timeoutMs, "it did not come in time " + explain?.Invoke());
                Thread.Sleep(50);
            }
        }
    }

    // Starts the server stand-in on a free loopback port for each test and points the app's client at it.
    public abstract class ServerStandInTests : IAsyncLifetime
    {
        protected WebApplication server;

        public virtual async Task InitializeAsync()
        {
            // Port 0 lets the system pick a free port; server.Urls then gives the bound address.
            server = await ServerApp.StartAsync("http://127.0.0.1:0");
            ServerHelper.ServerUrl = server.Urls.First();
        }

        public virtual async Task DisposeAsync()
        {
            // Cleared so that nothing after this test reaches this server's address.
            ServerHelper.ServerUrl = null;
            await server.DisposeAsync();
        }
    }
}
