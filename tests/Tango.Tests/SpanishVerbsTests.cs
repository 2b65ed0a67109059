/*
 * Starts the Spanish verbs app, opens the chart of one verb from the list, checks its present and
 * preterite forms, then goes back.
 */
using Microsoft.Maui.Dispatching;
using Shared;

namespace Tango.Tests
{
    public class SpanishVerbsTests
    {
        [Fact]
        public void TheVerbListOpensAVerbsChartAndBackReturns()
        {
            var app = new TangoApp(AppType.SpanVerbs);
            UiLoop.WaitIdle(1500);
            Assert.Contains("VerbListPage", app.Render());

            // With its quotes the text matches the verb item itself, not a longer word.
            app.Tap("\"vivir\"");
            var chart = app.Render();
            Assert.Contains("\"vivir\"", chart);
            Assert.Contains("\"vivo\" \"vives\" \"vive\" \"vivimos\" \"vivís\" \"viven\"", chart);
            Assert.Contains("\"viví\" \"viviste\" \"vivió\" \"vivimos\" \"vivisteis\" \"vivieron\"", chart);

            app.Screen.Back();
            Assert.Contains("VerbListPage", app.Render());
        }
    }
}
