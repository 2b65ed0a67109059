/*
 * These tests start the Korean or Kanji app on a fresh data folder and drive it through the text
 * screen, with Tap, WaitFor and Render. They cover the Hangul charts, the Settings page, the
 * purchase and premium pages, and lesson locking under each monetization strategy. Start copies
 * the packaged database and writes the chosen SETTINGS assignments before the app reads them, and
 * resets InAppBillingStandIn so no queued purchase carries over from another test. OnIPhone
 * switches the host platform for a single test, and Printed collects the app's printed output so
 * ads, audio and review requests can be asserted.
 */
using Microsoft.Maui.Devices;
using Microsoft.Maui.Hosting;
using Plugin.InAppBilling;
using Shared;
using Shared.Model;
using Shared.Model.SqlEntities;
using Shared.Pages;
using Shared.Pages.Charts;
using Shared.Pages.Quizzes;
using Shared.Pages.Settings;
using SQLite;
using static Tango.Tests.TangoApp;

namespace Tango.Tests
{
    // Hangul charts, Settings, buying a level and going premium, driven as the text screen drives them.
    // The monetization strategy is read from SETTINGS.MONETIZATIONTYPEINDEX as the app starts (1 Paywall,
    // 2 Ads, 0 None); the Korean app sells nothing on Android, so its ads run with the platform set to iOS.
    public class SettingsAndPurchaseTests
    {
        /// <summary>
        /// Each intro count is set to 3, which keeps level descriptions from opening over the
        /// lesson list when a level is tapped.
        /// </summary>
        const string NoLevelIntros = "LVLDESCSHOWNCOUNT1 = 3, LVLDESCSHOWNCOUNT2 = 3, LVLDESCSHOWNCOUNT3 = 3";
        /// <summary>
        /// This is joined into one UPDATE by Start, so several strategies and flags can be combined
        /// with extra assignments.
        /// </summary>
        const string AdsAfterTheFirstLesson = "MONETIZATIONTYPEINDEX = 2, FIRSTLESSONCOMPLETED = 1, RATEMESHOWN = 1";

        [Fact]
        public void EachKoreanLevelsChartButtonOpensItsHangulChartAndBackReturnsToTheLessons()
        {
            // The loop below is laid out as (level to tap, chart button, expected page type, a
            // label that only that chart shows).
            var app = Start(AppType.Korean, NoLevelIntros);
            var charts = new (string Level, string Button, Type Page, string Shows)[]
            {
                ("Level 1", "Basic Characters", typeof(BasicHangulChartPage), "label \"ㅑ\""),
                ("Level 2", "Double Characters", typeof(DoubleHangulChartPage), "label \"ㅘ\""),
                ("Level 3", "Final Consonants", typeof(FinalConsChartPage), "label \"Final pronunciations: \""),
            };
            // Each pass must end back on the level list, so the next level's name can be tapped.
            foreach (var chart in charts)
            {
                app.Tap(chart.Level);
                app.WaitFor(s => s.Contains(chart.Button));
                app.Tap(chart.Button);
                Assert.IsType(chart.Page, app.Page);
                var screen = app.Render();
                Assert.Contains($"label \"{chart.Button}\"", screen);
                Assert.Contains(chart.Shows, screen);

                // The first backx leaves the chart for the lesson list, and the second leaves the
                // lesson list for the levels.
                app.Tap("backx.png");
                Assert.IsType<LessonSelectPage>(app.Page);
                app.Tap("backx.png");
            }
        }

        [Fact]
        public void SettingsControlsWriteTheirColumnsTheFontRaisesFontChangedAndTheButtonsOpenTheirPages()
        {
            var app = Start(AppType.Korean, NoLevelIntros);
            OpenSettings(app, "Level 1");
            var fontChanges = 0;
            // The handler is removed in finally, so later tests that raise FontChanged do not
            // change this count.
            EventHandler<EventArgs> counter = (s, e) => fontChanges++;
            Global.FontChanged += counter;
            try
            {
                app.Tap("button \"Female\"");
                app.Tap("button \"Keyboard\"");
                app.Tap("button \"Self Grade\"");
                app.Tap("button \"2\"");
                app.Tap("button \"Off\"");
                // The first five taps change no font, so any raise before the Stylized tap would
                // fail here.
                Assert.Equal(0, fontChanges);
                app.Tap("button \"Stylized\"");
                app.WaitFor(s => fontChanges > 0);   // raised half a second later
                // One tap must give exactly one event, even after the delayed raise.
                Assert.Equal(1, fontChanges);
            }
            finally
            {
                Global.FontChanged -= counter;
            }
            var settings = DB.GetSettings();
            // The tuple lists the columns in the order of the taps above.
            Assert.Equal((1, 1, 1, 1, 0, 1), (settings.VOICEGENDER, settings.HANGULETOKANSWERFORMAT, settings.HANGULKTOEANSWERFORMAT,
                settings.KANAQUESTIONCOUNT, settings.AUDIOSPEED, settings.MAINFONT));
            // Choosing Stylized also moves Global.JapaneseFontIndex, not only the MAINFONT column.
            Assert.Equal(1, Global.JapaneseFontIndex);

            // Nothing is bought yet, so the row is absent.
            Assert.DoesNotContain("Cloud Backup", app.Render());
            app.Tap("Send Feedback");
            Assert.IsType<SettingsSendFeedbackPage>(app.Page);

            // Cloud Backup is offered once anything has been bought.
            app.Screen.Back();
            // Settings is left first and then reopened by the gear, so the page that shows Cloud
            // Backup is opened after PURCH2 is written.
            app.Tap("darkbackx.png");
            DB.ExecuteAsync("UPDATE SETTINGS SET PURCH2 = 1").GetAwaiter().GetResult();
            app.Tap("gear.png");
            app.Tap("Cloud Backup");
            Assert.IsType<CloudBackupPage>(app.Page);
        }

        [Fact]
        public void TappingALockedLessonOpensThePurchasePageWhereBuyingAndRestoringAreRefusedAndNoThanksGoesBack()
        {
            // The Kanji app is started under the Paywall strategy, which index 1 selects.
            var app = Start(AppType.Kanji, "MONETIZATIONTYPEINDEX = 1");
            OpenKanjiLessons(app);
            // Lesson 3 is the first lesson locked under Paywall (see the locking test), so tapping
            // it opens the purchase page.
            app.Tap("\"Lesson 3\"");
            Assert.IsType<PurchasePage>(app.Page);
            app.WaitFor(s => s.Contains("label \"Unlock for $9.99 (40% off)\""));

            // No purchase was queued with InAppBillingStandIn.CompleteNextPurchase, so the
            // purchase ends in the error message.
            app.Tap("Unlock for $9.99");
            app.WaitFor(s => s.Contains("label \"There was an error with the purchasing process.\""));
            Assert.False(Global.AnyPurchasesMade());

            // The error message takes the button's place for a while, so the wait allows up to
            // 6000 ms for it to come back.
            app.WaitFor(s => s.Contains("Unlock for $9.99"), 6000);
            app.Tap("Restore Purchases");
            app.WaitFor(s => s.Contains("label \"There was an error with the purchasing process.\""));
            app.WaitFor(s => s.Contains("NO, THANKS"), 6000);
            app.Tap("NO, THANKS");
            Assert.IsType<LessonSelectPage>(app.Page);
            // The row keeps its "Locked" cell after both refusals.
            Assert.Contains("row \"一\" \"Lesson 3\" \"一, 二, 三\" \"Locked\"", app.Render());
            Assert.False(Global.AnyPurchasesMade());
        }

        [Fact]
        public void ThePhonesBackLeavesAPageAsItsOwnBackDoesSoSettingsReopensAndTheReopenedLessonsStayLocked()
        {
            var app = Start(AppType.Kanji, "MONETIZATIONTYPEINDEX = 1");
            // Back leaves Settings the same way the page's own back button does, and the gear then
            // opens a new Settings page.
            OpenSettings(app, "JLPT N5");
            app.Screen.Back();
            app.Tap("gear.png");
            Assert.IsType<SettingsPage>(app.Page);
            // The two Backs leave Settings and then the lesson list, so OpenKanjiLessons can tap
            // the level again.
            app.Screen.Back();
            app.Screen.Back();
            OpenKanjiLessons(app);
            app.Tap("聞く");
            // The lesson list is reopened, and it still locks this entry under Paywall.
            Assert.IsType<PurchasePage>(app.Page);
        }

        [Fact]
        public void ThePaywallsUnlockButtonBuysAllLevelsAndTheLessonsOpen()
        {
            var app = Start(AppType.Kanji, "MONETIZATIONTYPEINDEX = 1");
            try
            {
                OpenKanjiLessons(app);
                app.Tap("\"Lesson 3\"");
                app.WaitFor(s => s.Contains("Unlock for $9.99"));

                // The page's one purchase button, under "Unlock all levels and lessons!", buys all levels.
                InAppBillingStandIn.CompleteNextPurchase("all_levels_one_time_purch");
                app.Tap("Unlock for $9.99");
                app.WaitFor(s => s.Contains("label \"Purchase successful!\""));
                var settings = DB.GetSettings();
                // A single all-levels purchase sets the three purchase columns together.
                Assert.Equal((1, 1, 1), (settings.PURCH1, settings.PURCH2, settings.PURCH7));

                // The wait covers the return to the lesson list and the list redrawing without any
                // "Locked" cell.
                app.WaitFor(s => app.Page is LessonSelectPage && !s.Contains("Locked"));
                app.Tap("\"Lesson 3\"");
                Assert.IsType<QuizPage>(app.Page);
            }
            finally
            {
                // This runs even when an assert fails, so a queued purchase that was never used
                // cannot complete in another test.
                InAppBillingStandIn.Reset();
            }
        }

        [Fact]
        public void GoPremiumInSettingsOpensThePremiumPageWhereUpgradingAndRestoringAreRefusedAndNoThanksGoesBack()
        {
            // The three strings become one UPDATE that sets the Ads strategy, the first lesson
            // done, RATEMESHOWN and ADSPURCHASESCREENSHOWN.
            var app = Start(AppType.Kanji, AdsAfterTheFirstLesson, "ADSPURCHASESCREENSHOWN = 1");
            OpenKanjiLessons(app);
            app.Tap("gear.png");
            app.Tap("Go Premium");
            Assert.IsType<PurchWithAdsPage>(app.Page);
            app.WaitFor(s => s.Contains("label \"Upgrade for $9.99 (40% off)\""));

            app.Tap("Upgrade for $9.99");
            app.WaitFor(s => s.Contains("label \"There was an error with the purchasing process.\""));
            app.WaitFor(s => s.Contains("Upgrade for $9.99"), 6000);
            app.Tap("Restore Purchases");
            app.WaitFor(s => s.Contains("label \"There was an error with the purchasing process.\""));
            Assert.False(Global.AnyPurchasesMade());

            // The page's own backx returns to Settings, just as NO, THANKS does below.
            app.Tap("backx.png");
            Assert.IsType<SettingsPage>(app.Page);
            app.Tap("Go Premium");
            app.WaitFor(s => s.Contains("Upgrade for $9.99"));
            app.Tap("NO, THANKS");
            Assert.IsType<SettingsPage>(app.Page);
            Assert.False(Global.AnyPurchasesMade());
        }

        [Fact]
        public void UnderAdsALessonOffersPremiumOnceThenShowsAnInterstitialNearItsEnd()
        {
            // The platform is set to iOS for this test only, since the Korean app sells nothing on
            // Android.
            OnIPhone(() =>
            {
                var app = Start(AppType.Korean, AdsAfterTheFirstLesson, NoLevelIntros,
                    "HANGULETOKANSWERFORMAT = 2, KANAQUESTIONCOUNT = 0, AUDIOSPEED = 0");
                // On iOS, MONETIZATIONTYPEINDEX = 2 does give the Ads strategy.
                Assert.Equal(MonetizationStrat.Ads, Global.MonetizationStrat);
                app.Tap("Level 1");

                // The premium page comes when one character is left, once.
                app.Tap("\"가, 나, 사\"");
                app.TapWhenShown("button \"OK\"");   // the hint
                // The lesson has three characters, so after two answers one is left, and that is
                // when the premium page opens.
                AnswerShownCharacter(app);
                AnswerShownCharacter(app);
                var screen = app.WaitFor(s => s.Contains("== PurchWithAdsPage =="));
                Assert.Contains("label \"Premium is also available in the settings menu.\"", screen);
                // The flag has to be written before the lesson goes on, so the next lesson offers
                // an ad and not this page again.
                app.WaitFor(s => DB.GetSettings().ADSPURCHASESCREENSHOWN == 1);
                app.TapWhenShown("NO, THANKS");
                AnswerShownCharacter(app);
                app.WaitFor(s => s.Contains("\"가, 나, 사\" \"Learned\""));

                // From then on it is an ad: the interstitial, or the premium page and the interstitial after No thanks.
                var shown = Printed(() =>
                {
                    app.Tap("\"기, 니, 시\"");
                    AnswerShownCharacter(app);
                    AnswerShownCharacter(app);
                    var next = app.WaitFor(s => s.Contains("== PurchWithAdsPage ==") || s.Contains("Memorize this character..."));
                    // Either outcome is accepted, and in both cases the interstitial line must
                    // appear.
                    if (next.Contains("== PurchWithAdsPage =="))
                    {
                        app.TapWhenShown("NO, THANKS");
                    }
                    app.WaitFor(s => app.Page is QuizPage);
                });
                Assert.Contains("[ad] interstitial YOUR_IOS_KOREAN_INTERSTITIAL_AD_UNIT_ID (shows nothing)", shown);
            });
        }

        [Fact]
        public void OnAndroidTheFirstTapOnALaterLessonOnceTheFirstIsLearnedAsksGooglePlayForAReviewAndTheNextOpensIt()
        {
            // The first lesson is marked done and no review has been asked for yet.
            var app = Start(AppType.Korean, NoLevelIntros, "FIRSTLESSONCOMPLETED = 1, RATEMESHOWN = 0");
            app.Tap("Level 1");
            var shown = Printed(() =>
            {
                app.TapWhenShown("\"기, 니, 시\"");
                // The first tap asks for the review and writes RATEMESHOWN = 1, and the app stays
                // on the lesson list.
                app.WaitFor(s => DB.GetSettings().RATEMESHOWN == 1);
                Assert.IsType<LessonSelectPage>(app.Page);
                app.Tap("\"기, 니, 시\"");
                app.WaitFor(s => app.Page is QuizPage);
            });
            // Exactly one request is printed, so the second tap opens the quiz without asking
            // again.
            Assert.Single(shown, "[review] in-app review requested");
        }

        [Fact]
        public void PaywallLocksLessonsFromSortOrderThreeUntilTheirLevelIsBoughtAndOtherStrategiesLockNothing()
        {
            var locked = KanjiLockedLessons("MONETIZATIONTYPEINDEX = 1");
            // Range(3, 41) yields Lesson 3 up to Lesson 43, which is 41 lessons, so Lessons 1 and
            // 2 are always open.
            Assert.Equal(Enumerable.Range(3, 41).Select(n => $"Lesson {n}"), locked);
            Assert.Equal(41, KanjiLockedLessons("MONETIZATIONTYPEINDEX = 9").Count);   // unknown: Paywall
            // PURCH2 alone does not open these lessons, while PURCH1 in the next line opens all of
            // them.
            Assert.Equal(41, KanjiLockedLessons("MONETIZATIONTYPEINDEX = 1, PURCH2 = 1").Count);
            Assert.Empty(KanjiLockedLessons("MONETIZATIONTYPEINDEX = 1, PURCH1 = 1"));
            Assert.Empty(KanjiLockedLessons("MONETIZATIONTYPEINDEX = 2"));
            Assert.Empty(KanjiLockedLessons("MONETIZATIONTYPEINDEX = 0"));

            // The Korean app sells nothing on Android, whatever the database says.
            var app = Start(AppType.Korean, NoLevelIntros, "MONETIZATIONTYPEINDEX = 1");
            // The platform here is Android, so the strategy is None even with index 1 in the
            // database.
            Assert.Equal(MonetizationStrat.None, Global.MonetizationStrat);
            app.Tap("Level 1");
            // "Ready To Learn!" shows that the list has been drawn, and only then is a missing
            // "Locked" meaningful.
            Assert.DoesNotContain("Locked", app.WaitFor(s => s.Contains("Ready To Learn!")));
        }

        [Fact]
        public void QuestionsPerCharacterAndTheVoiceChosenInSettingsShapeTheNextLesson()
        {
            var app = Start(AppType.Korean, NoLevelIntros);
            OpenSettings(app, "Level 1");
            // These taps choose Multiple Choice, one question per character and the Female voice.
            app.Tap("button \"Multiple Choice\"");
            app.Tap("button \"1\"");
            app.Tap("button \"Female\"");
            app.Tap("darkbackx.png");

            app.Tap("\"가, 나, 사\"");
            app.TapWhenShown("button \"OK\"");   // the hint
            var played = Printed(() =>
            {
                AnswerShownCharacter(app);
                AnswerShownCharacter(app);
                AnswerShownCharacter(app);
            });
            // The file name ends in _F, which matches the Female voice chosen above.
            Assert.Contains("[audio] AudioFiles/나_F.mp3 (not in package)", played);
            app.WaitFor(s => s.Contains("\"가, 나, 사\" \"Learned\""));
        }

        [Fact]
        public void AnswerFormatsChosenInSettingsPickTheNextLessonsQuestionsAndKanjisWritingRowPicksDrawing()
        {
            // KANAQUESTIONCOUNT = 1 is written before start, so the lesson asks the Multiple
            // Choice question and then the Self Grade one.
            var app = Start(AppType.Korean, NoLevelIntros, "KANAQUESTIONCOUNT = 1");
            OpenSettings(app, "Level 1");
            // The Korean Settings page has no Writing Lessons row.
            Assert.DoesNotContain("Writing Lessons", app.Render());
            app.Tap("button \"Multiple Choice\"");
            app.Tap("button \"Self Grade\"");
            app.Tap("darkbackx.png");
            app.Tap("\"가, 나, 사\"");
            app.TapWhenShown("button \"OK\"");   // the hint
            AnswerShownCharacter(app);
            AnswerShownCharacter(app);
            // After two memorize screens, the Self Grade answer format appears as a "Show Answer"
            // button.
            app.WaitFor(s => s.Contains("Show Answer"));

            // Writing as the E->K answer makes the first question a drawing.
            app.Tap("backx.png");
            app.Tap("gear.png");
            app.Tap("button \"Writing\"");
            app.Tap("darkbackx.png");
            app.Tap("\"가, 나, 사\"");
            app.TapWhenShown("button \"OK\"");   // the hint
            app.WaitFor(s => s.Contains("writing view"));

            // The Kanji app has a Writing Lessons row: it picks drawing for a single-kanji word's second question.
            app = Start(AppType.Kanji);
            OpenKanjiLessons(app);
            app.Tap("gear.png");
            var screen = app.Render();
            Assert.Contains("label \"Questions Per Word:\"", screen);
            // The Kanji app's Settings page has no E->K answer format row.
            Assert.DoesNotContain("English To Korean Answer Format:", screen);
            // Find gives the label's screen number, and the two options follow it as +1 and +2,
            // which write WRITING 0 and 1.
            app.Screen.Tap(app.Find("label \"Writing Lessons:\"") + 1);
            Assert.Equal(0, DB.GetSettings().WRITING);
            app.Screen.Tap(app.Find("label \"Writing Lessons:\"") + 2);
            Assert.Equal(1, DB.GetSettings().WRITING);
        }

        // ---- helpers ----

        // The app started on a fresh data folder whose packaged database first had these SETTINGS assignments
        // (the settings the app reads as it starts, such as MONETIZATIONTYPEINDEX).
        static TangoApp Start(AppType appType, params string[] settings)
        {
            // A lesson list left open by an earlier test keeps this static set, and a new list would then never check progress.
            Global.IsProgressRefreshLoopRunning = false;
            InAppBillingStandIn.Reset();
            var folder = Directory.CreateTempSubdirectory("tango-app-").FullName;
            // With no assignments the folder stays empty and is handed to TangoApp as it is.
            if (settings.Length > 0)
            {
                var db = Path.Combine(folder, "db.sqlite");
                File.Copy(Path.Combine(HostSettings.PackageDirectory, "db.sqlite"), db);
                using (var connection = new SQLiteConnection(db))
                {
                    // Example: Start(Kanji, "MONETIZATIONTYPEINDEX = 1", "PURCH1 = 1") runs one
                    // UPDATE that sets both columns.
                    connection.Execute("UPDATE SETTINGS SET " + string.Join(", ", settings));
                }
            }
            return new TangoApp(appType, folder);
        }

        static void OnIPhone(Action test)
        {
            HostSettings.Platform = DevicePlatform.iOS;
            try
            {
                test();
            }
            finally
            {
                // The platform is put back to Android even if the test throws, so later tests in
                // the process run on Android.
                HostSettings.Platform = DevicePlatform.Android;
            }
        }

        static void OpenSettings(TangoApp app, string level)
        {
            app.Tap(level);
            // The lesson list has to be drawn before gear.png can be tapped on it.
            app.WaitFor(s => s.Contains("Ready To Learn!"));
            app.Tap("gear.png");
            Assert.IsType<SettingsPage>(app.Page);
        }

        static void OpenKanjiLessons(TangoApp app)
        {
            app.Tap("JLPT N5");
            app.WaitFor(s => s.Contains("Ready To Learn!"));
        }

        static List<string> KanjiLockedLessons(string settings)
        {
            var app = Start(AppType.Kanji, settings);
            OpenKanjiLessons(app);
            // The match needs the lesson name, one quoted field and then "Locked". For row "一"
            // "Lesson 3" "一, 二, 三" "Locked" it yields "Lesson 3".
            return System.Text.RegularExpressions.Regex.Matches(app.Render(), "\"(Lesson \\d+)\" \"[^\"]*\" \"Locked\"")
                .Select(m => m.Groups[1].Value).ToList();
        }

        // Taps OK on the "Memorize this character..." question shown, then waits for the next page or question.
        static void AnswerShownCharacter(TangoApp app)
        {
            app.WaitFor(s => s.Contains("Memorize this character..."));
            // The current question view is kept, so that two "Memorize" screens in a row are not
            // taken as one and the same question.
            var view = ((QuizPageViewModel)app.Page.BindingContext).QuestionAnswerView;
            app.Tap("label \"OK\"");
            // The wait ends when the quiz closes or a new question view takes the place of the one
            // answered.
            app.WaitFor(s => !(app.Page is QuizPage) || ((QuizPageViewModel)app.Page.BindingContext).QuestionAnswerView != view);
        }
    }
}
