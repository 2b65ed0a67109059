/*
 * Starts the Korean app and checks what a first start gives: the level list it opens on, and the
 * seeded rows, which a second start on the same data folder keeps.
 */
using Shared;
using Shared.Model;

namespace Tango.Tests
{
    public class StartTests
    {
        [Fact]
        public void KoreanAppOpensOnItsLevelsAndATapOpensTheNextPage()
        {
            var app = new TangoApp();
            var screen = app.Render();
            Assert.Contains("LevelSelectPage", screen);
            Assert.Contains("Level 1", screen);
            Assert.Contains("Level 2", screen);
            Assert.Contains("Level 3", screen);

            app.Tap("Level 1");
            Assert.Contains("LevelDescriptionView", app.Render());
        }

        [Fact]
        public async Task FirstRunMigratesOnceAndASecondStartKeepsTheData()
        {
            var app = new TangoApp();
            Assert.Equal(16, DB.GetSettings().J6MIGRATIONNUM);
            Assert.Equal(3, (await DB.GetLevels()).Count);
            Assert.Equal(25, (await DB.GetAllGroups()).Count);
            Assert.Equal(93, (await DB.GetKanas()).Count);

            // A changed title shows whether the second start kept the data or seeded it again.
            await DB.ExecuteAsync("UPDATE L SET TITLE = 'Mine' WHERE SORTORDER = 1");
            // Reusing the first folder makes this start open the same database.
            var again = new TangoApp(AppType.Korean, app.DataFolder);
            Assert.Contains("Mine", again.Render());
            Assert.Equal(16, DB.GetSettings().J6MIGRATIONNUM);
        }
    }
}
