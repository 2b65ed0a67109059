// Stand-in for the phone's screen and touch input (MAUI's platform handlers; there is no device here): the current page as numbered text, driven by commands.
using System.Diagnostics;
using System.Globalization;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Graphics;

namespace Microsoft.Maui.Hosting
{
    /// <summary>
    /// The text screen. Render() lists the current page's visible labels, buttons, image buttons,
    /// entries/editors, check boxes, images, writing views and list rows, numbered [1], [2]...,
    /// then the open alert. Tap/Type/Draw refer to the numbers of the last Render().
    /// Every command runs on the UI thread, then waits for the UI thread to go idle and lays the
    /// page out again.
    /// </summary>
    public class Screen
    {
        const string Help =
            "commands: tap N | type N TEXT | draw N x,y x,y ... | back | yes | no | ok | look | wait [SECONDS] | quit";

        readonly Application app;
        readonly object sync = new object();
        List<ScreenItem> items = new List<ScreenItem>();
        readonly int busyAtStart;

        public Screen(Application app)
        {
            this.app = app ?? throw new ArgumentNullException(nameof(app));
            busyAtStart = BusyPoolThreads();
        }

        /// <summary>The page on top: the MainPage, or the top of its navigation stack.</summary>
        public Page CurrentPage => OnUi(() => ScreenTree.CurrentPage(app));

        public string Render()
        {
            Settle();
            var (text, list) = OnUi(() => ScreenTree.Render(ScreenTree.CurrentPage(app), Alerts.Current));
            lock (sync)
            {
                items = list;
            }
            return text;
        }

        public void Tap(int n)
        {
            var item = Item(n);
            RefuseWhileAlertOpen();
            OnUi(() => ScreenInput.Tap(app, item));
            Settle();
        }

        public void Type(int n, string text)
        {
            var item = Item(n);
            RefuseWhileAlertOpen();
            OnUi(() => ScreenInput.Type(app, item, text ?? ""));
            Settle();
        }

        /// <summary>
        /// One stroke on a writing view: the points are touch positions in the view's own units
        /// (0..Width, 0..Height from its top-left corner), fed as touch down, moves and up.
        /// </summary>
        public void Draw(int n, IEnumerable<Point> stroke)
        {
            var item = Item(n);
            var points = (stroke ?? throw new ArgumentNullException(nameof(stroke))).ToList();
            if (points.Count == 0)
            {
                throw new ArgumentException("a stroke needs at least one point", nameof(stroke));
            }
            RefuseWhileAlertOpen();
            var touch = OnUi(() => ScreenInput.BeginStroke(app, item));

            // Down at the first point, a move to each further point, up where the finger is.
            OnUi(() => touch.Down(points[0]));
            foreach (var p in points.Skip(1))
            {
                OnUi(() => touch.Move(p));
            }
            OnUi(() => touch.Up(points[points.Count - 1]));
            Settle();
        }

        /// <summary>On Android the phone's back button goes to the app's activity (its OnBackPressed; set as the activity starts).</summary>
        public static Action BackPressed { get; set; }

        /// <summary>The phone's back button: cancels an open alert, else goes to the activity on Android, else pops the navigation stack.</summary>
        public void Back()
        {
            if (Alerts.Current != null)
            {
                Answer(false);
                return;
            }
            var navigation = OnUi(() => ScreenTree.NavigationFor(app));
            if (navigation == null)
            {
                throw new InvalidOperationException("this is the first page: there is nothing to go back to");
            }
            if (BackPressed != null && HostSettings.Platform == Devices.DevicePlatform.Android)
            {
                OnUi(BackPressed);
            }
            else
            {
                UiLoop.InvokeAsync(() => navigation.PopAsync(false)).GetAwaiter().GetResult();
            }
            Settle();
        }

        public void Answer(bool accept)
        {
            var alert = Alerts.Current ?? throw new InvalidOperationException("no alert is open");
            OnUi(() => alert.Answer(accept));
            Settle();
        }

        /// <summary>Prints the screen, then reads one command a line until quit or the end of input.</summary>
        public void Run(TextReader input, TextWriter output)
        {
            output.WriteLine(Render());
            output.WriteLine(Help);
            while (true)
            {
                output.Write("> ");
                output.Flush();
                var line = input.ReadLine();
                if (line == null)
                {
                    output.WriteLine();
                    return;
                }
                line = line.Trim();
                if (line.Length == 0)
                {
                    continue;
                }
                var parts = line.Split((char[])null, 3, StringSplitOptions.RemoveEmptyEntries);
                var verb = parts[0].ToLowerInvariant();
                if (verb == "quit" || verb == "exit")
                {
                    return;
                }
                try
                {
                    Execute(verb, parts, line);
                }
                catch (Exception e)
                {
                    while ((e is AggregateException || e is System.Reflection.TargetInvocationException) && e.InnerException != null)
                    {
                        e = e.InnerException;
                    }
                    output.WriteLine($"! {e.Message}");
                    if (e is FormatException)
                    {
                        output.WriteLine(Help);
                    }
                    continue;
                }
                output.WriteLine(Render());
            }
        }

        void Execute(string verb, string[] parts, string line)
        {
            switch (verb)
            {
                case "tap":
                    Tap(Number(parts));
                    break;
                case "type":
                    // TEXT is the rest of the line after the number, kept as typed (it may be empty).
                    var n = Number(parts);
                    var rest = line.Substring(line.IndexOf(parts[1], parts[0].Length, StringComparison.Ordinal) + parts[1].Length);
                    Type(n, rest.StartsWith(" ") ? rest.Substring(1) : rest);
                    break;
                case "draw":
                    Draw(Number(parts), ParsePoints(parts.Length > 2 ? parts[2] : ""));
                    break;
                case "back":
                    Back();
                    break;
                case "yes":
                case "ok":
                    Answer(true);
                    break;
                case "no":
                    Answer(false);
                    break;
                case "look":
                    break;
                case "wait":
                    var seconds = parts.Length > 1 ? double.Parse(parts[1], CultureInfo.InvariantCulture) : 1;
                    Thread.Sleep(TimeSpan.FromSeconds(seconds));
                    break;
                default:
                    throw new FormatException($"unknown command '{verb}'");
            }
        }

        static int Number(string[] parts)
        {
            if (parts.Length < 2 || !int.TryParse(parts[1], NumberStyles.None, CultureInfo.InvariantCulture, out var n))
            {
                throw new FormatException($"'{parts[0]}' needs an item number");
            }
            return n;
        }

        static List<Point> ParsePoints(string text)
        {
            var points = new List<Point>();
            foreach (var pair in text.Split((char[])null, StringSplitOptions.RemoveEmptyEntries))
            {
                var xy = pair.Split(',');
                if (xy.Length != 2
                    || !double.TryParse(xy[0], NumberStyles.Float, CultureInfo.InvariantCulture, out var x)
                    || !double.TryParse(xy[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var y))
                {
                    throw new FormatException($"'{pair}' is not a point x,y");
                }
                points.Add(new Point(x, y));
            }
            if (points.Count == 0)
            {
                throw new FormatException("draw needs at least one point x,y");
            }
            return points;
        }

        ScreenItem Item(int n)
        {
            List<ScreenItem> current;
            lock (sync)
            {
                current = items;
            }
            if (current.Count == 0)
            {
                Render();
                lock (sync)
                {
                    current = items;
                }
            }
            if (n < 1 || n > current.Count)
            {
                throw new InvalidOperationException($"there is no item [{n}] on the screen (1..{current.Count})");
            }
            return current[n - 1];
        }

        static void RefuseWhileAlertOpen()
        {
            if (Alerts.Current != null)
            {
                throw new InvalidOperationException("an alert is open: answer it first (yes / no)");
            }
        }

        // Waits until the UI thread has nothing left to do and lays the current page out again. Work the app
        // handed to the thread pool (Task.Run, ConfigureAwait(false) continuations) may still post to the UI
        // thread, so this repeats while pool threads are busy or queued, for at most SettleLimitMs.
        // Timers (Task.Delay) are not waited for: `wait SECONDS` does that. Pool threads that were already busy
        // when the screen was made (a test runner's own) are not the app's work.
        void Settle()
        {
            var clock = Stopwatch.StartNew();
            var self = Thread.CurrentThread.IsThreadPoolThread ? 1 : 0;
            while (true)
            {
                UiLoop.WaitIdle();
                OnUi(() => ScreenTree.CurrentPage(app)?.ForceLayout());
                UiLoop.WaitIdle();
                if ((ThreadPool.PendingWorkItemCount == 0 && BusyPoolThreads() <= Math.Max(self, busyAtStart)) || clock.ElapsedMilliseconds > SettleLimitMs)
                {
                    return;
                }
                Thread.Sleep(20);
            }
        }

        const int SettleLimitMs = 10000;

        static int BusyPoolThreads()
        {
            ThreadPool.GetMaxThreads(out var max, out _);
            ThreadPool.GetAvailableThreads(out var available, out _);
            return max - available;
        }

        static void OnUi(Action action)
        {
            if (UiLoop.IsUiThread)
            {
                action();
            }
            else
            {
                UiLoop.Invoke(action);
            }
        }

        static T OnUi<T>(Func<T> func)
        {
            var result = default(T);
            OnUi(() => { result = func(); });
            return result;
        }
    }
}
