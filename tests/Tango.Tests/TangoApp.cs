using System.Reflection;
using System.Text.RegularExpressions;
using Korean;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Hosting;
using Shared;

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
            HostSettings.AppDataDirectory = DataFolder;
            // a new process starts with the gear free; the previous test's app may have left it taken
            typeof(Shared.ViewModel).GetField("isShowingSettings", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
            Screen = new Screen(Program.Start(appType));
            UiLoop.WaitIdle(300);
        }

        public string Render() => Screen.Render();

        public Page Page => Screen.CurrentPage;

        // The number of the first listed item whose line holds the text.
        public int Find(string text)
        {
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
                Assert.True(clock.ElapsedMilliseconds < timeoutMs, "the screen did not come:\n" + screen);
                Thread.Sleep(50);
            }
        }
    }
}
