using Microsoft.Maui.Controls;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Hosting;
using Shared;
using Shared.Model;

namespace Tango.Tests
{
    public class SettingsAndPurchaseTests
    {
        [Fact]
        public void Dbg()
        {
            var folder = Directory.CreateTempSubdirectory("tango-h7-").FullName;
            File.Copy(Path.Combine(AppContext.BaseDirectory, "db.sqlite"), Path.Combine(folder, "db.sqlite"));
            using (var c = new SQLite.SQLiteConnection(Path.Combine(folder, "db.sqlite")))
            {
                c.Execute("UPDATE SETTINGS SET MONETIZATIONTYPEINDEX=2, FIRSTLESSONCOMPLETED=1, RATEMESHOWN=1, ADSPURCHASESCREENSHOWN=1");
            }
            var app = new TangoApp(AppType.Kanji, folder);
            var sw = System.Diagnostics.Stopwatch.StartNew();
            Console.Error.WriteLine(app.Render() + sw.ElapsedMilliseconds);
            app.Tap("JLPT N5");
            Console.Error.WriteLine(app.Render() + sw.ElapsedMilliseconds);
            UiLoop.WaitIdle(500);
            app.Screen.Tap(3);
            app.Tap("Go Premium");
            Thread.Sleep(1000); UiLoop.WaitIdle();
            Dump(app.Page, 0);
            app.Tap("Upgrade");
            Thread.Sleep(4000); UiLoop.WaitIdle();
            Dump(app.Page, 0);
        }

        static void Dump(Element e, int d)
        {
            if (e is VisualElement v)
                Console.Error.WriteLine($"{new string(' ', d * 2)}{e.GetType().Name} vis={v.IsVisible} {v.X},{v.Y} {v.Width}x{v.Height} {(e as Label)?.Text}");
            foreach (var c in e.LogicalChildren) Dump(c, d + 1);
        }
    }
}
