using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Shared;
using Shared.Controls;
using Shared.Helpers;
using Shared.Model;
using Shared.Model.SqlEntities;
using Shared.Pages.Quizzes;
using Shared.Pages.Quizzes.QuizViews;
using Point = Microsoft.Maui.Graphics.Point;
using static Tango.Tests.TangoApp;

namespace Tango.Tests
{
    // The Korean course: levels, lessons, cram quizzes, hints, reviews, the stroke reminder and audio,
    // driven as the text screen drives them. Settings a job is not about are set in the database as input.
    public class KoreanCourseTests
    {
        [Fact]
        public void ALevelShowsItsDescriptionOnTheFirstThreeVisitsThenGoesStraightToItsLessons()
        {
            // Each visit to Level 1 raises LVLDESCSHOWNCOUNT1 by one, and the description is shown
            // while the count is still under three.
            var app = Start();
            for (var visit = 1; visit <= 3; visit++)
            {
                app.Tap("Level 1");
                Assert.Contains("== LevelDescriptionView ==", app.Render());
                Assert.Equal(visit, DB.GetSettings().LVLDESCSHOWNCOUNT1);
                app.Screen.Back();
            }

            // On the fourth visit the count is already 3, so the lesson list opens and the count
            // stays at 3.
            app.Tap("Level 1");
            Assert.Contains("== LessonSelectPage ==", app.Render());
            Assert.Equal(3, DB.GetSettings().LVLDESCSHOWNCOUNT1);
        }

        [Fact]
        public void TheLessonListShowsEachLessonsStateTheCentreButtonsAndScrollsToTheFirstUnlearned()
        {
            // A count of 3 skips the level description, so tapping Level 1 opens the lesson list
            // at once.
            var app = Start("UPDATE SETTINGS SET LVLDESCSHOWNCOUNT1 = 3");
            Learn(1, 2, 3, 4);
            MakeAllDue();

            app.Tap("Level 1");
            // Both texts are awaited because the row states and the review buttons can appear on
            // different renders.
            var screen = app.WaitFor(s => s.Contains("Ready To Learn!") && s.Contains("Review Past Due"));
            Assert.Contains("row \"사\" \"다, 아, 자, 차\" \"Learned\" (scrolled to)", screen);
            Assert.Contains("row \"하\" \"카, 타, 파, 하\" \"Ready To Learn!\"", screen);
            // The row ends right after its characters because it has no state label; carriage
            // returns are removed so the match holds with either line ending.
            Assert.Contains("row \"야\" \"야, 어, 여\"\n", screen.Replace("\r", ""));
            Assert.Contains("label \"Basic Characters\"", screen);
            Assert.Contains("label \"Review All\"", screen);

            // Where lessons are sold, the ones past the free two are locked until bought.
            app.Tap("backx.png");
            Global.MonetizationStrat = MonetizationStrat.Paywall;
            app.Tap("Level 1");
            screen = app.WaitFor(s => s.Contains("Locked"));
            // 기 is one of the two free lessons and is already learned, so it shows its state
            // rather than a lock.
            Assert.Contains("row \"기\" \"기, 니, 시\" \"Learned\"", screen);
            Assert.Contains("row \"라\" \"라, 마, 바\" \"Locked\"", screen);
        }

        [Fact]
        public void LearningALessonAsksEachCharacterUntilRightThenSchedulesItsFirstReviews()
        {
            // Answers typed on the Hangul keyboard (E->K) and chosen from four (K->E); each character three times.
            var app = Start("UPDATE SETTINGS SET LVLDESCSHOWNCOUNT1 = 3, KANAQUESTIONCOUNT = 2, AUDIOSPEED = 0, HANGULETOKANSWERFORMAT = 1, HANGULKTOEANSWERFORMAT = 0");
            app.Tap("Level 1");
            app.Tap("\"가, 나, 사\"");
            app.TapWhenShown("button \"OK\"");

            var asked = new List<string>();
            var wrongOnce = false;
            var refusedKey = false;
            View view = null;
            while (true)
            {
                // The question just answered; the wait below returns when the quiz closes or a
                // different question shows.
                var answered = view;
                // A null CurrentQuestion between two questions counts as the old one, so the wait
                // does not end early.
                var screen = app.WaitFor(s => !(app.Page is QuizPage) || (app.CurrentQuestion ?? answered) != answered);
                view = app.CurrentQuestion;
                if (!(app.Page is QuizPage))
                {
                    break;
                }
                if (view is KanaShowView)
                {
                    asked.Add(((KanaShowViewModel)view.BindingContext).J + " show");
                    Assert.Contains("label \"Memorize this character...\"", screen);
                    app.Screen.Tap(Number(screen, "label \"OK\""));
                    continue;
                }
                var vm = (KanaFourButtonViewModel)view.BindingContext;
                if (vm.KeyBoardIsVisible)
                {
                    // The correct text of a keyboard question is the character, and its SUBCHARS
                    // are the keys in the order they are typed.
                    var k = Kana(vm.CorrectText);
                    asked.Add(k.J + " keyboard");
                    if (!refusedKey)
                    {
                        // A key that is not next in the syllable is refused (disabled); the answer still counts as right.
                        app.Screen.Tap(Number(screen, "button \"ㅎ\""));
                        Assert.Contains("button \"ㅎ\" (disabled)", app.Render());
                        refusedKey = true;
                    }
                    foreach (var key in k.SUBCHARS)
                    {
                        // The screen is rendered again before every key because item numbers and
                        // disabled states change after each tap.
                        app.Screen.Tap(Number(app.Render(), $"button \"{key}\""));
                    }
                    continue;
                }
                var j = ((KanaFourButtonViewModel)view.BindingContext).QuestionText;
                asked.Add(j + " choice");
                // Only 나's first choice question is answered wrong, so exactly one character is
                // asked again.
                if (!wrongOnce && j == "나")
                {
                    // A wrong choice is greyed out; the character counts as wrong and is asked again.
                    app.Screen.Tap(Number(screen, $"label \"{new[] { vm.Button1Text, vm.Button2Text, vm.Button3Text }.First(t => t != vm.CorrectText)}\""));
                    wrongOnce = true;
                }
                app.Screen.Tap(Number(screen, $"label \"{vm.CorrectText}\""));
            }

            // After its wrong answer 나 is asked by choice a second time, while 가 has already moved
            // on to the keyboard.
            Assert.Equal(new[] { "가 show", "나 show", "가 choice", "나 choice", "가 keyboard", "나 choice" }, asked.Take(6));
            // Each character is typed exactly once, in lesson order, and the lesson ends on the
            // last one.
            Assert.Equal(new[] { "가 keyboard", "나 keyboard", "사 keyboard" }, asked.Where(a => a.EndsWith("keyboard")));
            Assert.Equal("사 keyboard", asked.Last());
            Assert.True(refusedKey);
            var list = app.WaitFor(s => s.Contains("Learned"));
            Assert.Contains("row \"가\" \"가, 나, 사\" \"Learned\"", list);
            Assert.Contains("row \"기\" \"기, 니, 시\" \"Ready To Learn!\"", list);
            Assert.Equal(1, DB.GetSettings().FIRSTLESSONCOMPLETED);
            foreach (var j in new[] { "가", "나", "사" })
            {
                var prog = DB.GetProg(Kana(j).PROG).GetAwaiter().GetResult();
                // A first lesson leaves every character at level 1 both ways, with its first
                // reviews about three minutes later.
                Assert.Equal((1, 1, 1), (prog.LEVEL_NUM, prog.ETOK_LEVEL, prog.KTOE_LEVEL));
                AssertAbout(DateTime.Now.AddMinutes(3), prog.ETOK_NEXTR);
                AssertAbout(DateTime.Now.AddMinutes(3), prog.KTOE_NEXTR);
            }
        }

        [Fact]
        public void ALessonWithAHintOpensItAndTheBookmarkListsTheLevelsHints()
        {
            var app = Start("UPDATE SETTINGS SET LVLDESCSHOWNCOUNT1 = 3");
            app.Tap("Level 1");
            app.Tap("\"가, 나, 사\"");
            var screen = app.WaitFor(s => s.Contains("== HintWrapper =="));
            Assert.Contains("label \"Writing lessons\"", screen);
            Assert.Contains("image i1_writinglessons.png", screen);
            Assert.Contains("Draw each stroke from the green to the red dots.", screen);
            app.Tap("OK");
            Assert.IsType<QuizPage>(app.Page);

            app.Tap("backx.png");
            app.Tap("bookmarkicon.png");
            // The wait is for the last row, so that the row count below sees the whole list.
            screen = app.WaitFor(s => s.Contains("row \"Vowel and consonant syllables\" \"7\""));
            Assert.Contains("== HintsListPage ==", screen);
            // Only numbered items count; each hint row is one line starting with its item number.
            Assert.Equal(6, screen.Split('\n').Count(l => l.Contains("] row ")));
            Assert.Contains("[7] row \"Silent ㅇ Pronunciation\" \"3\"", screen);

            app.Tap("Silent ㅇ Pronunciation");
            screen = app.WaitFor(s => s.Contains("image i3_silentchar.png"));
            Assert.Contains("only the vowel ㅏ is pronounced in 아", screen);
            app.Tap("button \"OK\"");
            Assert.DoesNotContain("i3_silentchar.png", app.Render());
        }

        [Fact]
        public void ReviewsMoveTheSrsLevelsAndNextReviewTimesAsProgressModelComputes()
        {
            // E->K answers chosen from four, K->E answers graded by the learner.
            var app = Start("UPDATE SETTINGS SET LVLDESCSHOWNCOUNT1 = 3, AUDIOSPEED = 0, HANGULETOKANSWERFORMAT = 2, HANGULKTOEANSWERFORMAT = 1");
            Learn(1);
            // Each character passed two hours ago at level 2 and fell due both ways about an hour ago; 가 is due E->K first, the others K->E.
            var passed = DateTime.Now.AddHours(-2).Ticks;
            var due = DateTime.Now.AddHours(-1).Ticks;
            // The database keeps times as ticks, so the SQL is given DateTime ticks.
            DB.ExecuteAsync($"UPDATE PROG SET ETOK_LEVEL = 2, KTOE_LEVEL = 2, ETOK_PASS = {passed}, KTOE_PASS = {passed}, ETOK_NEXTR = {due}, KTOE_NEXTR = {due}").GetAwaiter().GetResult();
            // One minute earlier than the others, so 가 E->K is the first question of the review.
            DB.ExecuteAsync($"UPDATE PROG SET ETOK_NEXTR = {due - TimeSpan.TicksPerMinute} WHERE CLOUDUNID = 'k가'").GetAwaiter().GetResult();

            app.Tap("Level 1");
            app.WaitFor(s => s.Contains("Review Past Due"));
            app.Tap("Review Past Due");
            Assert.IsType<QuizPage>(app.Page);

            var answered = new List<(bool EToK, bool Correctly)>();
            while (!(answered.Any(a => a.EToK) && answered.Any(a => !a.EToK) && answered.Any(a => a.Correctly)))
            {
                // The first answer is wrong: due again in a tenth of the last interval, level 1.
                // The others are right, an hour late: three times the two hours since the pass (give or take a quarter), level 4.
                var correctly = answered.Count > 0;
                var (k, eToK) = AnswerReview(app, correctly);
                answered.Add((eToK, correctly));
                var prog = DB.GetProg(k.PROG).GetAwaiter().GetResult();
                var (level, next) = eToK ? (prog.ETOK_LEVEL, prog.ETOK_NEXTR) : (prog.KTOE_LEVEL, prog.KTOE_NEXTR);
                if (correctly)
                {
                    // Six hours is three times the two hours since the pass, and 7.5 hours adds a
                    // quarter of that.
                    Assert.InRange(next, DateTime.Now.AddHours(6).AddMinutes(-1), DateTime.Now.AddHours(7.5));
                    Assert.Equal(4, level);
                }
                else
                {
                    // The last interval ran from the pass two hours ago to the due time an hour
                    // ago, so one hour; a tenth of it is six minutes.
                    AssertAbout(DateTime.Now.AddMinutes(6), next);
                    Assert.Equal(1, level);
                }
            }

            app.Tap("backx.png");
            app.WaitFor(s => s.Contains("Review All"));
            app.Tap("Review All");
            Assert.IsType<QuizPage>(app.Page);
            var (asked, askedEToK) = AnswerReview(app, true);
            var askedProg = DB.GetProg(asked.PROG).GetAwaiter().GetResult();
            // Review All asks even when nothing is due, and the answer records its pass time as
            // now.
            AssertAbout(DateTime.Now, askedEToK ? askedProg.ETOK_PASS : askedProg.KTOE_PASS);
        }

        [Fact]
        public void ThreeWrongStrokesOnGaShowTheStrokeReminderAndTheCharacterIsThenWrittenAsTheDotsSay()
        {
            var app = Start("UPDATE SETTINGS SET LVLDESCSHOWNCOUNT1 = 3, AUDIOSPEED = 0");
            app.Tap("Level 1");
            app.Tap("\"가, 나, 사\"");
            app.TapWhenShown("button \"OK\"");
            var screen = app.WaitFor(s => s.Contains("writing view"));
            Assert.Contains("label \"Write this character...\"", screen);
            // The marks are the dots of 가's first stroke on a square 374-unit view.
            Assert.Contains("writing view 374x374 offset 0,16 marks 67,68 61,268", screen);
            var writingView = Number(screen, "writing view");

            // The first stroke turned at its arch but ended above its start.
            var upwards = new List<Point> { new(180, 181), new(497, 195), new(330, 100), new(163, 50) };
            DrawStroke(app, writingView, upwards);
            // Two wrong strokes are not yet enough for the reminder; the third one shows it.
            DrawStroke(app, writingView, upwards);
            Assert.DoesNotContain("i1a_writinglessons.png", app.Render());
            DrawStroke(app, writingView, upwards);
            screen = app.Render();
            Assert.Contains("image i1a_writinglessons.png", screen);
            Assert.Contains("label \"Remember to draw each stroke from the green to the red dot.\"", screen);
            Assert.True(((QuizPageViewModel)app.Page.BindingContext).IsStrokeReminderVisible);

            // Drawn from dot to dot, each stroke is taken and the next stroke's dots show; the last one brings OK.
            var strokes = Strokes(Kana("가"));
            DrawStroke(app, writingView, strokes[0]);
            // Once the first stroke is accepted, the marks move to the second stroke's dots.
            Assert.Contains("marks 278,42 278,336", app.Render());
            DrawStroke(app, writingView, strokes[1]);
            DrawStroke(app, writingView, strokes[2]);
            var view = app.CurrentQuestion;
            app.TapWhenShown("label \"OK\"");
            app.WaitForNext(view);
            // The next written question is 나, so the one before it was 가, now finished.
            Assert.Equal("나", ((KanaDrawViewModel)app.CurrentQuestion.BindingContext).HintChar);
        }

        [Fact]
        public void PlayButtonsAndAutoplayPlayTheCharactersFileInTheChosenVoice()
        {
            // VOICEGENDER 1 picks the _F files and 0 the _M files, as the two checks below show.
            var app = Start("UPDATE SETTINGS SET LVLDESCSHOWNCOUNT1 = 3, AUDIOSPEED = 1, VOICEGENDER = 1, HANGULETOKANSWERFORMAT = 2");
            Learn(1);
            app.Tap("Level 1");
            app.WaitFor(s => s.Contains("Ready To Learn!"));

            // Opening the lesson card plays its character on its own, before any button is tapped.
            var played = Played(() => app.Tap("\"기, 니, 시\""));
            Assert.Contains("label \"Memorize this character...\"", app.Render());
            Assert.Equal(new[] { "[audio] AudioFiles/기_F.mp3 (not in package)" }, played);

            // The voice is changed in the database only; the play button picks up the new value
            // without the card being reopened.
            DB.ExecuteAsync("UPDATE SETTINGS SET VOICEGENDER = 0").GetAwaiter().GetResult();
            played = Played(() => app.Tap("(PlayButton)"));
            Assert.Equal(new[] { "[audio] AudioFiles/기_M.mp3 (not in package)" }, played);
        }

        [Fact]
        public void HangulBuilderComposesKeysIntoSyllablesAndSplitsThemBack()
        {
            // Start opens the database, which SyllableForChars needs for the course's characters.
            Start();
            var builder = new HangulBuilder();
            // Each key returns the syllable built so far, not just the key.
            Assert.Equal("ㅎ", builder.AddChar("ㅎ"));
            Assert.Equal("하", builder.AddChar("ㅏ"));
            Assert.Equal("한", builder.AddChar("ㄴ"));
            Assert.Equal("ㅎㅏㄴ", HangulBuilder.CharsForSyllable("한"));

            // Syllables missing from the built-in table come from the course's characters (K.SUBCHARS).
            builder = new HangulBuilder();
            Assert.Equal(new[] { "ㄱ", "가", "각" }, new[] { "ㄱ", "ㅏ", "ㄱ" }.Select(builder.AddChar));
            Assert.Equal("ㄱㅏㄱ", HangulBuilder.CharsForSyllable("각"));

            // A sequence that starts with a vowel gives no syllable, and a character outside the
            // tables gives no keys; both come back as "".
            Assert.Equal("", HangulBuilder.SyllableForChars("ㅏㄱ"));
            Assert.Equal("", HangulBuilder.CharsForSyllable("x"));
        }

        [Fact]
        public void WriteViewAcceptsStrokesDrawnAsTheRelsSayAndRejectsOthers()
        {
            // 가: the first stroke arches east (A11-3) before coming down; the second starts right of the first.
            var (view, events) = WriteView("[S1;A11-3;E1,S1s|S2,E1n,S1e;E2,S2s,S1e|S3,S2s,E2n,S1e;E3,S2s,E2n,S3e]");

            // The move to (330,456) lies halfway between the arch apex (497,195) and the end
            // (163,717), so the arch has turned back.
            Assert.True(view.CheckTouchDown(new Cord(180, 181)));
            view.CheckTouchMove(new Cord(497, 195));
            view.CheckTouchMove(new Cord(330, 456));
            Assert.True(view.CheckTouchEnd(new Cord(163, 717)));
            Assert.Equal(new[] { "line" }, events);

            // The second stroke started left of the first stroke's start.
            Assert.False(view.CheckTouchDown(new Cord(40, 112)));
            Assert.Equal(new[] { "line", "wrong: The 2nd stroke should start to the right of the start of the 1st stroke.", "reset" }, events);

            // After the reset, an arch that never turns back is not finished at its end point.
            events.Clear();
            Assert.True(view.CheckTouchDown(new Cord(180, 181)));
            view.CheckTouchMove(new Cord(497, 195));
            // An end that was never preceded by a turn back from the apex only resets, with no
            // wrong message.
            Assert.False(view.CheckTouchEnd(new Cord(600, 717)));
            Assert.Equal(new[] { "reset" }, events);

            // 나's first stroke drawn backwards.
            (view, events) = WriteView("[S1;E1,S1s,S1e|S2,E1n,S1e;E2,S2s,S1e|S3,S2s,E2n,S1e;E3,S2s,E2n,S3e]");
            // Starts bottom right and ends top left, against the rel's top-to-bottom order.
            Assert.True(view.CheckTouchDown(new Cord(616, 612)));
            Assert.False(view.CheckTouchEnd(new Cord(204, 165)));
            Assert.Equal("wrong: The 1st stroke should be drawn from top to bottom.", events[0]);
        }

        [Fact]
        public async Task ProgressModelSchedulesLongerAfterARightAnswerAndShorterAfterAWrongOne()
        {
            Start();
            var ga = Kana("가");
            await ProgressModel.InitializeProgressForK(ga);
            var prog = await ProgressModel.GetOrAddProgForK(ga);
            Assert.Equal((1, 1), (prog.ETOK_LEVEL, prog.KTOE_LEVEL));
            AssertAbout(DateTime.Now.AddMinutes(3), prog.ETOK_NEXTR);

            // Right before it is due (level 1): the interval is kept, never shortened.
            var before = prog.ETOK_NEXTR;
            // The arguments are the answer's correctness and its direction, so this call is right
            // and E->K.
            await ProgressModel.SetProgressForK(prog, true, true);
            // 3.8 minutes leaves room for the three-minute interval to grow slightly, but not to
            // shrink.
            Assert.InRange(prog.ETOK_NEXTR, before, DateTime.Now.AddMinutes(3.8));

            // Wrong after a ten-day interval (K to E): due again in one day, level 4, and saved.
            prog.KTOE_LEVEL = 4;
            prog.KTOE_PASS = DateTime.Now.AddDays(-10);
            prog.KTOE_NEXTR = DateTime.Now;
            await ProgressModel.SetProgressForK(prog, false, false);
            var saved = await DB.GetProg(prog.id);
            AssertAbout(DateTime.Now.AddDays(1), saved.KTOE_NEXTR);
            // A one-day interval is 1440 minutes, which is level 4 in the table below.
            Assert.Equal(4, saved.KTOE_LEVEL);
            // KTOE_DIRTY marks the row as changed for syncing with the server.
            Assert.Equal(1, saved.KTOE_DIRTY);

            // 1440 minutes is a day and 11520 is eight days; one minute past that reaches level
            // 10.
            Assert.Equal(new[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10 },
                new[] { 15, 60, 240, 1440, 2160, 2880, 5760, 8640, 11520, 11521 }.Select(m => ProgressModel.LevelForProgress(DateTime.Now.AddMinutes(m), DateTime.Now)));
        }

        [Fact]
        public void NexterHangulCramWritesWhenWritingIsTheAnswerFormatAndAsksBothWaysOtherwise()
        {
            Start("UPDATE SETTINGS SET HANGULETOKANSWERFORMAT = 0, HANGULKTOEANSWERFORMAT = 1, WRITINGDAKUTEN = 0");
            // A fixed seed keeps the random choices, and so the mode lists, the same on every run.
            var random = new Random(1);
            var ga = Kana("가");
            // The last argument is the position in the cram, so each list is one character's
            // sequence of questions.
            Assert.Equal(new[] { QuizMode.KanaDraw100, QuizMode.KanaDraw70, QuizMode.KanaKeyboard, QuizMode.KanaDraw20, QuizMode.KanaDraw0, QuizMode.KanaDraw0 },
                Enumerable.Range(0, 6).Select(p => NexterHangulCram.GetNext(random, ga, p)));

            // No writing for characters with diacritics unless allowed, nor when the E->K answer is typed or chosen.
            ga.HASDIACRITS = 1;
            Assert.Equal(new[] { QuizMode.KanaShow, QuizMode.SelfGradeKanaKToE, QuizMode.KanaKToE, QuizMode.SelfGradeKanaKToE, QuizMode.KanaKToE },
                Enumerable.Range(0, 5).Select(p => NexterHangulCram.GetNext(random, ga, p)));
            ga.HASDIACRITS = 0;
            DB.ExecuteAsync("UPDATE SETTINGS SET HANGULETOKANSWERFORMAT = 2, HANGULKTOEANSWERFORMAT = 0").GetAwaiter().GetResult();
            Assert.Equal(new[] { QuizMode.KanaShow, QuizMode.KanaKToE, QuizMode.KanaEToK, QuizMode.KanaKToE },
                Enumerable.Range(0, 4).Select(p => NexterHangulCram.GetNext(random, ga, p)));
            DB.ExecuteAsync("UPDATE SETTINGS SET HANGULETOKANSWERFORMAT = 1").GetAwaiter().GetResult();
            // With the E->K answer typed, position 2 is the keyboard question instead of a choice.
            Assert.Equal(QuizMode.KanaKeyboard, NexterHangulCram.GetNext(random, ga, 2));
        }

        // ---- helpers ----

        static TangoApp Start(string settingsSql = null)
        {
            // A lesson list left open by an earlier test keeps this static set, and a new list would then never check progress.
            Global.IsProgressRefreshLoopRunning = false;
            var app = new TangoApp();
            if (settingsSql != null)
            {
                DB.ExecuteAsync(settingsSql).GetAwaiter().GetResult();
            }
            return app;
        }

        static K Kana(string j) => DB.GetKana(j).GetAwaiter().GetResult();

        // Learns level 1's lessons with these sort orders as the end of a cram lesson does.
        static void Learn(params int[] sortOrders)
        {
            // sortOrder is the lesson's place in level 1, so 1 is the first lesson (가, 나, 사).
            foreach (var g in DB.GetGroupsForLevelPk(1).GetAwaiter().GetResult().Where(g => sortOrders.Contains(g.sortOrder)))
            {
                ProgressModel.InitializeProgressForGroup(g);
            }
        }

        static void MakeAllDue()
        {
            var past = DateTime.Now.AddHours(-1).Ticks;
            DB.ExecuteAsync($"UPDATE PROG SET ETOK_NEXTR = {past}, KTOE_NEXTR = {past}").GetAwaiter().GetResult();
        }



        // The number of the first item whose line holds the text, in a screen just rendered.
        static int Number(string screen, string text)
        {
            // Item lines begin with "[n]" after their indent, and lines without a number cannot be
            // tapped.
            var line = screen.Split('\n').FirstOrDefault(l => l.Contains(text) && l.TrimStart().StartsWith("["));
            Assert.True(line != null, $"'{text}' is not on the screen:\n{screen}");
            var item = line.TrimStart();
            // The number between "[" and "]".
            return int.Parse(item.Substring(1, item.IndexOf(']') - 1));
        }

        // The character's strokes as the screen takes them: points in the writing view's own units,
        // start, each arch's apex and a point on the way back from it, end.
        static List<List<Point>> Strokes(K k)
        {
            return CordAndRelsHelper.ParseCords(k.CORDS).Select(stroke =>
            {
                var path = new List<Cord> { stroke.StartCord };
                // targets holds one entry more than MidCords, so targets[i + 1] always exists
                // inside the loop.
                var targets = stroke.MidCords.Concat(new[] { stroke.EndCord }).ToList();
                for (var i = 0; i < stroke.MidCords.Count; i++)
                {
                    path.Add(targets[i]);
                    // Halfway from an arch apex to the next target: with apex (497,195) and end
                    // (163,717) this gives (330,456).
                    path.Add(new Cord((targets[i].x + targets[i + 1].x) / 2.0, (targets[i].y + targets[i + 1].y) / 2.0));
                }
                path.Add(stroke.EndCord);
                return path.Select(c => new Point(c.x, c.y)).ToList();
            }).ToList();
        }

        // Draws one stroke given in cords (0..1000) on the quiz's writing view, placed as the renderer places touches.
        static void DrawStroke(TangoApp app, int n, List<Point> cords)
        {
            var view = FindElement<WriteView>(app.Page);
            // Both axes are scaled by Width because the view is square; (180,181) on a 374-wide
            // view at offset 0,16 lands at (67.3, 83.7).
            app.Screen.Draw(n, cords.Select(c => new Point(c.X / 1000 * view.Width + view.XOffSet, c.Y / 1000 * view.Width + view.YOffSet)));
        }

        static T FindElement<T>(Element element) where T : Element
        {
            // A hidden match is passed over and the search goes on into its children; the first
            // match found depth-first wins.
            if (element is T found && (!(element is VisualElement v) || v.IsVisible))
            {
                return found;
            }
            return element.LogicalChildren.Select(FindElement<T>).FirstOrDefault(e => e != null);
        }

        // Answers the review question shown (self-grade K->E or four-choice E->K); returns the character and its direction.
        static (K, bool) AnswerReview(TangoApp app, bool correctly)
        {
            var view = app.WaitForQuestion();
            Assert.NotNull(view);
            if (view is SelfGradeKoreanKToEView)
            {
                var k = Kana(((SelfGradeKoreanKToEViewModel)view.BindingContext).QuestionString);
                app.TapWhenShown("Show Answer");
                app.TapWhenShown(correctly ? "Answered Correctly" : "Answered Incorrectly");
                app.WaitForNext(view);
                return (k, false);
            }
            var vm = (KanaFourButtonViewModel)view.BindingContext;
            // The wait is for the correct label so that the item numbers are read from a screen
            // that shows the choices.
            var screen = app.WaitFor(s => s.Contains($"label \"{vm.CorrectText}\""));
            if (!correctly)
            {
                // A wrong choice is greyed out; the right one then closes the question, counted wrong.
                app.Screen.Tap(Number(screen, $"label \"{new[] { vm.Button1Text, vm.Button2Text, vm.Button3Text }.First(t => t != vm.CorrectText)}\""));
            }
            app.Screen.Tap(Number(screen, $"label \"{vm.CorrectText}\""));
            app.WaitForNext(view);
            // Four-choice review questions are always E->K here.
            return (Kana(vm.CorrectText), true);
        }

        static (WriteView, List<string>) WriteView(string rels)
        {
            var events = new List<string>();
            var view = new WriteView(rels, new GraphicsView(), new WriteViewDrawable());
            view.LineComplete += (s, e) => events.Add("line");
            view.IncorrectStroke += (s, e) => events.Add("wrong: " + e.ErrorMessage);
            view.Reset += (s, e) => events.Add("reset");
            return (view, events);
        }

        // The [audio] lines the MediaPlayer stand-in writes while the action runs.
        static List<string> Played(Action action) => Printed(action).Where(l => l.StartsWith("[audio]")).ToList();

        static void AssertAbout(DateTime expected, DateTime actual)
        {
            // Twenty seconds either side allows for the time the app takes between computing a
            // time and the check.
            Assert.InRange(actual, expected.AddSeconds(-20), expected.AddSeconds(20));
        }
    }
}
