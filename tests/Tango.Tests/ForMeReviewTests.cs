using System.Reflection;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Dispatching;
using Shared;
using Shared.Controls;
using Shared.Model;
using Shared.Pages;

namespace Tango.Tests
{
    public class ForMeReviewTests
    {
        static IEnumerable<T> All<T>(Element e) { if (e is T t) yield return t; foreach (var c in e.LogicalChildren) foreach (var x in All<T>(c)) yield return x; }
        [Fact]
        public void Scratch()
        {
            var app = new TangoApp(AppType.ForMe);
            DB.ExecuteAsync("INSERT INTO PROG(id, CLOUDUNID) VALUES(1, 'a|b')").GetAwaiter().GetResult();
            DB.ExecuteAsync("INSERT INTO W(G, J, KJ, K, ENG, PROG, AUDIOFILE) VALUES(1, '水[みず]', '水', 'みず', 'water', 1, 'mizu.mp3')").GetAwaiter().GetResult();
            foreach (var name in new[] { "Milli_Seconds_Base_Wait_After_Question", "Milli_Seconds_Per_Mora_Wait_After_EToK_Question", "Milli_Seconds_Per_Mora_Wait_After_KTOE_Question", "Milli_Seconds_Base_Wait_After_Answer", "Milli_Seconds_Per_Mora_Wait_After_Answer" })
                typeof(HandsFreeQuestionViewModel).GetField(name, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, name.Contains("Base") ? 300 : 0);
            app.Tap("Hands Free");
            var quiz = All<HandsFreeQuiz>(app.Page).Single();
            Console.Error.WriteLine("SCRATCH size " + quiz.Width + "x" + quiz.Height);
            var layout = All<AbsoluteLayout>(quiz).First();
            Console.Error.WriteLine("SCRATCH children " + layout?.Children.Count);
            app.Tap("Start");
            Thread.Sleep(3000);
            Console.Error.WriteLine("SCRATCH children " + layout?.Children.Count);
            app.Tap("Pause");
            Thread.Sleep(1000);
            Console.Error.WriteLine("SCRATCH\n" + app.Render());
        }
    }
}
