/*
 * Drives the ForMe and Kanji tools end to end. Each test first puts data into the in-process
 * server through ServerHelper or into the local database, builds a TangoApp and taps and types on
 * its rendered screen. It then checks the rendered text, the server's stored data or a helper's
 * return value. The screen is read as text whose items carry bracketed numbers, and Find and
 * FindAfter pull those numbers out so a tap can aim at an item found by its neighbours. Tests that
 * change shared static state (Global flags, the host idiom, the jisho frequency list) put it back
 * in finally or DisposeAsync, because all tests run in one collection. The last group calls
 * RelativeCreaterHelper, AutoParserAutoConjer and KanjiQAHelper directly.
 */
using System.Reflection;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Hosting;
using Shared;
using Shared.Ads;
using Shared.Helpers;
using Shared.Model;
using Shared.Model.SqlEntities;
using Shared.Pages;
using Shared.Pages.AppSpecific.Kanji;
using Shared.Pages.ForMe;
using Shared.Pages.ForMe.AutoParser;
using Shared.Pages.ForMe.JParser;
using Shared.Pages.ForMe.KanjiData;
using Shared.Pages.Quizzes.QuizViews;
using Shared.Server;
using TangoServer;
using WebModels;
using Point = Microsoft.Maui.Graphics.Point;
using static Tango.Tests.TangoApp;

namespace Tango.Tests
{
    // More ForMe tools: the cord editor, the auto parser, the Kanji data tools, the J-Parser
    // pages and the pages nothing opens, driven as the text screen drives them, with the server stand-in started in
    // this process and its data put in first. The Kanji tools run in the Kanji app (the ForMe app has no words), with
    // admin mode on (it shows the details page's QA and Rels buttons).
    [Collection("Tango app")]
    public class ForMeToolsTests : ServerStandInTests
    {
        // 木 as four strokes (across, down, left sweep, right sweep) and the RELS RelativeCreaterHelper makes of them.
        const string TreeCords = "[150,300;500,80;480,350;520,350],[;;;],[850,300;500,950;150,800;850,800]";
        /// <summary>
        /// TreeCords holds every stroke's start in its first bracket, the mid points in the second
        /// and the ends in the third, one entry per stroke split by ';'. The rels have one group
        /// per stroke split by '|', start then end split by ';', and each point is followed by the
        /// earlier points it lies north, south, east or west of. For example S2 at (500,80) is
        /// above S1 at (150,300), since y grows downwards, right of it, and left of E1 at
        /// (850,300), giving S2,S1n,S1e,E1w.
        /// </summary>
        const string TreeRels = "[S1;E1,S1e|S2,S1n,S1e,E1w;E2,S1s,S1e,E1w|S3,S2s,E2n,S1e,E1w;E3,S3s,S3w|S4,S2s,E3n,E3e,E1w;E4,S3s,S4e]";

        /// <summary>
        /// Global.jishosWithFreq is static, so the entries the jisho test adds would otherwise
        /// still be there in the next test of the collection.
        /// </summary>
        public override async Task DisposeAsync()
        {
            Global.jishosWithFreq.Clear();
            await base.DisposeAsync();
        }

        [Fact]
        public void CordEditorPlacesTheNextCharactersStrokesAndSendStoresThemWithTheirRels()
        {
            // Stored without cords, 十 is a character the server still needs strokes for, so it is
            // the one the editor behind C is handed.
            Wait(ServerHelper.UpdateWritingData(new WritingData { j = "十" }));
            var app = new TangoApp(AppType.ForMe);
            app.Tap("button \"C\"");
            app.WaitFor(s => s.Contains("entry \"十\"") && s.Contains("writing view"));

            // Each draw places the selected dot; N moves on to the stroke's end, then to a new stroke.
            PlaceDot(app, 150, 450);
            app.Tap("button \"N\"");
            PlaceDot(app, 850, 450);
            app.Tap("button \"N\"");
            PlaceDot(app, 500, 100);
            app.Tap("button \"N\"");
            PlaceDot(app, 500, 900);
            app.Tap("button \"Send\"");

            // Polled until the strokes arrive. The store's list is read directly because the
            // server's writing endpoints only hand out characters that still lack cords.
            var sent = Until(() => StoredWritingData().FirstOrDefault(o => o.j == "十" && o.cords != null));
            // The dots were placed as the start and end of the across stroke, then the start and
            // end of the down stroke. Starts (150,450) and (500,100) fill the first bracket, ends
            // (850,450) and (500,900) fill the third, and the middle keeps one empty mid point
            // slot per stroke.
            Assert.Equal("[150,450;500,100],[;],[850,450;500,900]", sent.cords);
            // E1 (850,450) lies east of S1 (150,450); S2 (500,100) lies north and east of S1 and
            // west of E1.
            Assert.Equal("[S1;E1,S1e|S2,S1n,S1e,E1w;E2,S1s,S1e,E1w]", sent.rels);
        }

        [Fact]
        public void AutoParserButtonOpensTheSettingsFromTheServerAndUpdateSavesThem()
        {
            // The seeded values must appear in the page's entry and editor before anything is
            // typed, which proves the page loads them from the server.
            Wait(ServerHelper.UpdateAutoParserSettings(new AutoParserSettings { CurrentTitle = "Old", CurrentData = "古い" }));
            var app = new TangoApp(AppType.ForMe);
            app.Tap("Auto Parser");
            app.WaitFor(s => s.Contains("entry \"Old\"") && s.Contains("editor \"古い\""));

            app.Screen.Type(app.Find("entry"), "News 1");
            app.Screen.Type(app.Find("editor"), "今日は雨が降る。");
            app.Tap("Update");
            app.WaitFor(s => s.Contains("== LevelSelectPage =="));
            var saved = Wait(ServerHelper.GetAutoParserSettings());
            // OriginalData was never seeded, yet after Update it equals the typed text, so Update
            // stores the new text as both the current and the original data.
            Assert.Equal(("News 1", "今日は雨が降る。", "今日は雨が降る。"), (saved.CurrentTitle, saved.CurrentData, saved.OriginalData));
        }

        [Fact]
        public void KanjiQAViewShowsAndStoresTheVerifiedFlagsRunsTheQAAndOpensItsTools()
        {
            // Only StrokeOrderVerified is set, so the view must show the stroke order box ticked
            // and the Rels box clear.
            Wait(ServerHelper.UpdateKanjiFixer_Kanji(new KanjiFixer_Kanji { Kj = "木", Ons = "モク", Kuns = "き", StrokeOrderVerified = 1 }));
            var app = OpenTreeDetails();
            app.Tap("button \"QA\"");
            app.WaitFor(s => s.Contains("== KanjiQAView ==") && s.Contains("[x]"));
            // The bracketed numbers are item numbers on the screen; each check box must directly
            // follow its label for FindAfter to tap the right one.
            Assert.Contains("label \"Stroke order:\"\n[12] check box [x]\n[13] label \"Rels:\"\n[14] check box [ ]", app.Render());

            app.Screen.Tap(FindAfter(app, "label \"Rels:\"", "check box"));
            // The lambda gives null until the server record has RelsVerified 1, so the wait ends
            // only once the tick has been stored.
            Until(() => Wait(ServerHelper.GetKanjiFixer_Kanji("木")).RelsVerified == 1 ? "" : null);
            app.Tap("button \"QA\"");
            var qa = app.WaitFor(s => s.Contains("No rels data"));
            // The rerun QA lists what is still unchecked for 木; with no word QA stored, its male
            // audio is reported as not verified.
            Assert.Contains("label \"No rels data\\nlevels not verified\\nwriting not verified\\n\"", qa);
            Assert.Contains("木 - male audio not verified", qa);

            app.Tap("Words");
            app.WaitFor(s => s.Contains("row \"木[き]\" \"tree\""));
            app.Tap("Linker");
            app.WaitFor(s => s.Contains("== TangoToJishoLinkerPage ==") && s.Contains("row \"木  き  tree\""));
            app.Screen.Back();
            app.Tap("button \"Rels\"");
            app.WaitFor(s => s.Contains("== KanjiRelFixer ==") && s.Contains("S1: "));
        }

        [Fact]
        public void KanjiRelFixerEditsAStrokesRelationsAndSendsThemToTheServerAndTheWord()
        {
            // 木 has no record on the server yet: Send makes it.
            var app = OpenTreeDetails();
            app.Tap("button \"Rels\"");
            // The first stroke's start has no relations and its end lies east of the start, as in
            // TreeRels.
            app.WaitFor(s => s.Contains("label \"S1: \\n\\nE1: S1e \""));

            // The empty entry takes a new relation; adding E2w attaches it to S1, as the next
            // label shows.
            app.Screen.Type(app.Find("entry \"\""), "E2w");
            app.Tap("Add");
            app.WaitFor(s => s.Contains("label \"S1: E2w \\n\\nE1: S1e \""));
            app.Tap("Send");

            // Only the first stroke's start changes, so "[S1;E1,S1e|" becomes "[S1,E2w;E1,S1e|"
            // and the rest of TreeRels is kept.
            string sent = "[S1,E2w;E1,S1e|" + TreeRels.Substring("[S1;E1,S1e|".Length);
            Assert.Equal(sent, Until(() => Wait(ServerHelper.GetKanjiFixer_Kanji("木")).Rels));
            // Send also writes the new rels into the local word row, not just to the server.
            Assert.Equal(sent, Until(() => Wait(DB.GetWordWithKjData("木")).RELS == sent ? sent : null));
        }

        [Fact]
        public void TangoToJishoLinkerShowsTheDictionaryEntriesOfTheSelectedWord()
        {
            // A JishoId of -1 makes the server give the entry a new id.
            Wait(ServerHelper.AddKanjiFixer_Jisho(new KanjiFixer_Jisho { JishoId = -1, Kj_BBSV = "木", K_BBSV = "き", MyAdd_Eng = "tree; wood" }));
            var app = OpenTreeDetails();
            app.Tap("button \"QA\"");
            app.WaitFor(s => s.Contains("== KanjiQAView =="));
            app.Tap("Linker");
            app.WaitFor(s => s.Contains("row \"木  き  tree\""));

            app.Tap("row \"木  き  tree\"");
            var screen = app.WaitFor(s => s.Contains("gloss: tree; wood"));
            // No gloss may come before the tapped row, so the dictionary entries are shown below
            // it and nowhere above.
            Assert.DoesNotContain("gloss", screen.Substring(0, screen.IndexOf("row \"木  き  tree\"")));
        }

        [Fact]
        public void KanjiAudioCheckerListsTheN1WordsWithoutGoodAudioAndGradesThem()
        {
            // The host idiom and Global.IsDebug are shared by every test, so the finally block
            // puts both back.
            HostSettings.Idiom = DeviceIdiom.Tablet;
            try
            {
                var app = new TangoApp(AppType.Kanji);
                Global.IsDebug = true;   // the tablet grid's QA and Audio buttons are the developer's
                // Input: a JLPT N1 level (tier 5) holding the lesson of 木, one of whose other words already has good audio.
                Wait(DB.ExecuteAsync("INSERT INTO L (ID, SORTORDER, TIER, TITLE) VALUES (99, 99, 5, 'JLPT N1')"));
                Wait(DB.ExecuteAsync("UPDATE G SET L = (SELECT PK FROM L WHERE TIER = 5) WHERE PK = (SELECT G FROM W WHERE J = '木[き]')"));
                var lesson = Wait(DB.GetWords(Wait(DB.GetFirstSingleKjWithKj("木")).G));
                // Another word of the lesson gets good male and female audio, and the checker must
                // leave that word out.
                var good = lesson.First(o => o.J != "木[き]");
                Wait(ServerHelper.AddOrUpdateWordQA(new KanjiFixer_WordQA { Word = good.J, QAType = KanjiQAHelper.MaleAudioQAType, Data1 = "good" }));
                Wait(ServerHelper.AddOrUpdateWordQA(new KanjiFixer_WordQA { Word = good.J, QAType = KanjiQAHelper.FemaleAudioQAType, Data1 = "good" }));

                app.Tap("JLPT N5");
                app.Tap("fourbyfour.png");
                app.Tap("button \"Audio\"");
                var list = app.WaitFor(s => s.Contains("row \"木[き]\" \"き\"\n"));
                // The count label covers every lesson word except the one that already has good
                // audio.
                Assert.Contains($"label \"{lesson.Count - 1}\"", list);
                Assert.DoesNotContain($"row \"{good.J}\"", list);

                app.Screen.Tap(Find(list, "row \"木[き]\"", "button \"Good\""));
                // One Good tap takes 木[き] off the list, so the count drops to two fewer than the
                // lesson size, and good is stored for both the male and the female audio.
                var graded = app.WaitFor(s => s.Contains($"label \"{lesson.Count - 2}\""));
                Assert.Contains("row \"木[き]\" \"き\" \"Good\"\n", graded);
                var qas = Wait(ServerHelper.GetQAForWord("木[き]"));
                // Sorted as text so the order in which the server returns the QAs does not matter.
                Assert.Equal(new[] { "FemaleAudio good", "MaleAudio good" }, qas.Select(o => $"{o.QAType} {o.Data1}").OrderBy(o => o));
            }
            finally
            {
                Global.IsDebug = false;
                HostSettings.Idiom = DeviceIdiom.Phone;
            }
        }

        [Fact]
        public void KanjiUnlockedWordRowsShowAndStoreEachGrade()
        {
            // A stored female need must show as the second box of the female pair ticked.
            Wait(ServerHelper.AddOrUpdateWordQA(new KanjiFixer_WordQA { Word = "木[き]", QAType = KanjiQAHelper.FemaleAudioQAType, Data1 = "need" }));
            var app = OpenTreeDetails();
            app.Tap("button \"QA\"");
            app.WaitFor(s => s.Contains("== KanjiQAView =="));
            app.Tap("Words");
            var row = app.WaitFor(s => s.Contains("button \"Female\"") && s.Contains("[x]"));
            Assert.Contains("button \"Female\"\n    [29] check box [ ]\n    [30] check box [x]", row);

            // On this layout item 26 is the male Good box and item 24 is the definition entry; a
            // change to the row's controls renumbers them.
            app.Screen.Tap(26);   // Male: Good
            app.Screen.Type(24, "tree; wood");   // a definition correction marks it Need
            // Three QAs are expected: the seeded female one and one from each of the two edits.
            // The query runs again once the count is right, so the list returned is the full one.
            var qas = Until(() => Wait(ServerHelper.GetQAForWord("木[き]")).Count == 3 ? Wait(ServerHelper.GetQAForWord("木[き]")) : null);
            // The definition correction stores need with the old definition, tree, and the new
            // text. Grades set without data leave Data2 and Data3 empty.
            Assert.Equal(new[] { "DefinitionVerified need tree tree; wood", "FemaleAudio need  ", "MaleAudio good  " },
                qas.Select(o => $"{o.QAType} {o.Data1} {o.Data2} {o.Data3}").OrderBy(o => o));
            Assert.Contains("[22] check box [ ]\n    [23] check box [x]", app.Render());
        }

        [Fact]
        public void JParserInputSavesTheParsersTitleAndText()
        {
            Wait(ServerHelper.UpdateJParserSettings(new JParserSettings { CurrentTitle = "Old", CurrentData = "古い" }));
            var app = new TangoApp(AppType.ForMe);
            // No XAML binds JParserButtonHit: run it as a bound button would.
            UiLoop.Invoke(() => ((LevelSelectViewModel)app.Page.BindingContext).JParserButtonHit.Execute(null));
            app.WaitFor(s => s.Contains("entry \"Old\"") && s.Contains("editor \"古い\""));

            app.Screen.Type(app.Find("entry"), "Letter");
            app.Screen.Type(app.Find("editor"), "本を読む");
            app.Tap("Update");
            app.WaitFor(s => s.Contains("== LevelSelectPage =="));
            var saved = Wait(ServerHelper.GetJParserSettings());
            Assert.Equal(("Letter", "本を読む"), (saved.CurrentTitle, saved.CurrentData));
        }

        [Fact]
        public void NewJishoViewAddsInflectionsAndAFreeEntryAndTheParserListsWhatIsStillUnknown()
        {
            // CurrentData becomes the parser's line. With jishosWithFreq cleared no part of it is
            // known, so the whole line is one unknown word.
            Wait(ServerHelper.UpdateJParserSettings(new JParserSettings { CurrentData = "本を書かない" }));
            var app = new TangoApp(AppType.ForMe);
            Global.jishosWithFreq.Clear();
            JParserViewModel parser = null;
            UiLoop.Invoke(() => parser = new JParserViewModel(app.Page.Navigation));
            // The wait ends once the parser shows the line it got from the server.
            Until(() => parser.CurrentLine == "本を書かない" ? "" : null);
            Assert.Equal(new[] { "本を書かない" }, parser.UnknownWords);

            // Nothing opens NewJishoView: it is pushed with the parser whose line it works on.
            OpenNewJisho(app, parser);
            app.Screen.Type(UVerbEntry(app, 0), "書く");
            app.Screen.Type(UVerbEntry(app, 1), "かく");
            app.Tap("button \"Add\"");   // refused: no English for the inflections
            // Checked straight after the tap: a refused Add leaves the view open.
            Assert.Contains("== NewJishoView ==", app.Render());
            app.Screen.Type(FindAfter(app, "label \"eng:\"", "entry"), "write");
            app.Tap("button \"Add\"");
            app.WaitFor(s => s.Contains("== LevelSelectPage =="));
            var negative = Wait(ServerHelper.GetKanjiFixer_Jisho("書かない"));
            // Adding 書く stores its inflected forms as separate jisho entries, each with its kana
            // and an English text naming the dictionary form, its meaning and the inflection.
            Assert.Equal(("かかない", "書く - write - Inf Neg"), (negative.K_BBSV, negative.MyAdd_Eng));
            Assert.Equal("書いて", Wait(ServerHelper.GetKanjiFixer_Jisho("書いて"))?.Kj_BBSV);
            Assert.Equal("かかなきゃ", Wait(ServerHelper.GetKanjiFixer_Jisho("書かなきゃ"))?.K_BBSV);
            // With 書かない now known, only 本を is left unknown.
            Assert.Equal(new[] { "本を" }, parser.UnknownWords);

            OpenNewJisho(app, parser);
            app.Screen.Type(FindAfter(app, "label \"KJ:\"", "entry"), "本");
            app.Screen.Type(FindAfter(app, "label \"K:\"", "entry"), "ほん");
            app.Screen.Type(FindAfter(app, "label \"Eng:\"", "entry"), "book");
            // Add Vocab stores the free entry from the KJ, K and Eng boxes, which leaves only を
            // unknown.
            app.Tap("Add Vocab");
            app.WaitFor(s => s.Contains("== LevelSelectPage =="));
            Assert.Equal("book", Wait(ServerHelper.GetKanjiFixer_Jisho("本")).MyAdd_Eng);
            Assert.Equal(new[] { "を" }, parser.UnknownWords);
        }

        // The pages nothing in the app opens: each builds, binds and renders when pushed as a host would.

        [Fact]
        public void DashboardTabletOpensWithItsDeviceButtonsBound()
        {
            var app = new TangoApp(AppType.ForMe);
            var screen = Open(app, () => new DashboardTablet());
            Assert.Contains("button \"iPad Pro Landscape\"", screen);
            // The button must have a command, which shows the page's bindings resolved when it was
            // pushed.
            Assert.NotNull(Descendant<Button>(app.Page, o => o.Text == "iPhone 11").Command);
        }

        [Fact]
        public void FontCheckViewOpensWithItsFuriganaSamplesOnItsViewModelsBackground()
        {
            var app = new TangoApp(AppType.ForMe);
            var screen = Open(app, () => new FontCheckView());
            // The background has to come from the view model's binding for it to be
            // Theme.DarkFlatBlue.
            Assert.Equal(Theme.DarkFlatBlue, app.Page.BackgroundColor);
            Assert.Contains("歳", screen);
        }

        [Fact]
        public void InlayAdViewOpensWithItsGoAdFreeButtonBound()
        {
            var app = new TangoApp(AppType.ForMe);
            Assert.Contains("button \"Go ad free\"", Open(app, () => new InlayAdView()));
            Assert.NotNull(Descendant<Button>(app.Page, o => o.Text == "Go ad free").Command);
        }

        [Fact]
        public void LoadingAdPageOpensWithItsGoAdFreeButtonBound()
        {
            var app = new TangoApp(AppType.ForMe);
            Assert.Contains("button \"Go ad free\"", Open(app, () => new LoadingAdPage()));
            Assert.NotNull(Descendant<Button>(app.Page, o => o.Text == "Go ad free").Command);
        }

        [Fact]
        public void KanaSelfGradeViewShowsItsCardInTheQuizsFontWithItsCommands()
        {
            // A quiz view: QuizPage shows it with the quiz's view model as its binding context (it has none of its own).
            var app = new TangoApp(AppType.Korean);
            var quiz = new QuizViewModel(app.Page.Navigation);
            // The view is wrapped in a ContentPage because it is not a page, and its binding
            // context is set here as QuizPage sets it.
            var screen = Open(app, () => new ContentPage { Content = new KanaSelfGradeView { BindingContext = quiz } });
            Assert.Contains("label \"우\"", screen);
            // The check asks for the same instance, so Show Answer must be bound to the quiz's
            // OkButtonHit and not just to any command.
            Assert.Same(quiz.OkButtonHit, Descendant<Shared.Controls.MyButton>(app.Page, o => o.Text == "Show Answer").DoneCommand);
        }

        // The rules under the jobs.

        [Fact]
        public void RelativeCreaterHelperConstrainsEachPointByTheEarlierPointsFarEnoughAway()
        {
            // CreateRels of TreeCords gives exactly TreeRels, which ties the two constants
            // together.
            Assert.Equal(TreeRels, new RelativeCreaterHelper().CreateRels(TreeCords));
            // A curve's mid points keep their arch direction; only the last five points are looked back at.
            Assert.Equal("[S1;A11-3;E1,S1s]", new RelativeCreaterHelper().CreateRels("[100,100],[500,300(3)],[100,900]"));
            // Every point after S1 sits at (500,500). S2, E2, S3 and E3 still have S1 among their
            // last five earlier points, so each is east of it. S4 is the seventh point, its last
            // five are E1 to E3, all on the same spot, so S4 and E4 get no relation.
            Assert.Equal("[S1;E1,S1e|S2,S1e;E2,S1e|S3,S1e;E3,S1e|S4;E4]",
                new RelativeCreaterHelper().CreateRels("[100,500;500,500;500,500;500,500],[;;;],[500,500;500,500;500,500;500,500]"));
        }

        [Fact]
        public void AutoParserAutoConjerGivesTheFormsOfEachWordType()
        {
            var forms = AutoParserAutoConjer.GetConjsForWords(new List<AutoParser_Word>
            {
                new AutoParser_Word { J = "書[か]く", Eng = "write", ConjType = "う" },
                new AutoParser_Word { J = "飲[の]む", Eng = "drink", ConjType = "う" },
                new AutoParser_Word { J = "行[い]く", Eng = "go", ConjType = "う" },
                new AutoParser_Word { J = "食[た]べる", Eng = "eat", ConjType = "る" },
                new AutoParser_Word { J = "高[たか]い", Eng = "tall", ConjType = "い" },
                new AutoParser_Word { J = "静[しず]か", Eng = "quiet", ConjType = "な" },
                new AutoParser_Word { J = "本[ほん]", Eng = "book", ConjType = "" },
            });
            // Form picks the generated form of a dictionary word whose English ends with the
            // inflection's name in brackets.
            string Form(string inf, string what) => forms.First(o => o.Inf == inf && o.Eng.EndsWith($"({what})")).J;

            Assert.Equal(("書[か]きます", "書[か]いて", "書[か]かない", "書[か]こう", "書[か]けば"),
                (Form("書[か]く", "present formal"), Form("書[か]く", "て"), Form("書[か]く", "neg"), Form("書[か]く", "volitional - let's do.."), Form("書[か]く", "conditional - if you..")));
            Assert.Equal(("飲[の]んで", "飲[の]んだ", "飲[の]んじゃう"),
                (Form("飲[の]む", "て"), Form("飲[の]む", "short past"), Form("飲[の]む", "finish by accident casual (しまう but casual)")));
            Assert.Equal("行[い]って", Form("行[い]く", "て"));
            Assert.Equal(("食[た]べます", "食[た]べない", "食[た]べられる"), (Form("食[た]べる", "present formal"), Form("食[た]べる", "neg"), Form("食[た]べる", "potential or passive")));
            Assert.Equal(("高[たか]くない", "高[たか]かった"), (Form("高[たか]い", "neg"), Form("高[たか]い", "past")));
            Assert.Equal("静[しず]かな", Form("静[しず]か", "noun modifying"));
            // A word whose ConjType is empty gets no forms.
            Assert.DoesNotContain(forms, o => o.Inf == "本[ほん]");

            var written = forms.First(o => o.J == "書[か]きます");
            // JNorm is the form with its furigana brackets removed, and Eng is the word's English
            // followed by the inflection in brackets.
            Assert.Equal(("書きます", "write (present formal)"), (written.JNorm, written.Eng));
        }

        [Fact]
        public void KanjiQAHelperPassesAVerifiedWordAndListsAFaultyWordsProblemsByWeight()
        {
            new TangoApp(AppType.ForMe);
            foreach (var (type, grade, data2) in new[] { ("MaleAudio", "good", ""), ("FemaleAudio", "good", ""), ("DefinitionVerified", "good", ""), ("SpecialTypeVerified", "good", "") })
            {
                Wait(ServerHelper.AddOrUpdateWordQA(new KanjiFixer_WordQA { Word = "木[き]", QAType = type, Data1 = grade, Data2 = data2 }));
            }
            var good = Wait(KanjiQAHelper.RunQAForWord(new W { J = "木[き]", KJ = "木", K = "き", ENG = "tree" }));
            // With all four QA types graded good, there are no red or orange errors, only the
            // similar definitions check in green, and the QA level is 2.
            Assert.Equal(("", "", "木 - no similar definitions not verified\n", 2), (good.RedErrors, good.OrangeErrors, good.GreenErrors, good.QALevel));

            // Male audio asked for again, female never checked, the definition sent back as it still reads.
            Wait(ServerHelper.AddOrUpdateWordQA(new KanjiFixer_WordQA { Word = "本[ほん]", QAType = "MaleAudio", Data1 = "need" }));
            Wait(ServerHelper.AddOrUpdateWordQA(new KanjiFixer_WordQA { Word = "本[ほん]", QAType = "DefinitionVerified", Data1 = "need", Data2 = "book" }));
            // The DefinitionVerified need carries the same text as ENG, so no definition error is
            // listed.
            var faulty = Wait(KanjiQAHelper.RunQAForWord(new W { J = "本[ほん]", KJ = "本", K = "ほん", ENG = "book" }));
            Assert.Equal("本 - male audio needed\n", faulty.RedErrors);
            Assert.Equal("本 - female audio not verified\n本 - special types not verified\n", faulty.OrangeErrors);
            Assert.Equal(0, faulty.QALevel);

            // Readings: an on reading in [], a kun reading in <>, and one the kanji does not have.
            var tree = new KanjiFixer_Kanji { Kj = "木", Ons = "モク、ボク", Kuns = "き、こ-" };
            Wait(ServerHelper.UpdateKanjiFixer_Kanji(tree));
            Assert.Equal("", KanjiQAHelper.DoesWordHaveValidReadingForKj(new W { J = "木[もく]", KJ = "木", K = "もく" }, tree));
            Assert.Equal("", KanjiQAHelper.DoesWordHaveValidReadingForKj(new W { J = "木<き>", KJ = "木", K = "き" }, tree));
            // An unknown reading gives a message naming the word, the kanji and K, followed by a
            // DB.UpdateWordJAndK line that sets the word's bracket to K.
            Assert.Equal("Readings not found for 木[もっく] - 木 - もく  =====\n\t\t\t            await DB.UpdateWordJAndK(\"木[もっく]\", \"木[もく]\", \"もく\").ConfigureAwait(false);",
                KanjiQAHelper.DoesWordHaveValidReadingForKj(new W { J = "木[もっく]", KJ = "木", K = "もく" }, tree));
        }

        /// <summary>
        /// Supplies OkButtonHit, the command KanaSelfGradeView binds to, as a no-op so that its
        /// identity can be checked.
        /// </summary>
        class QuizViewModel : ViewModel
        {
            public QuizViewModel(INavigation navigation) : base(navigation)
            {
            }

            public System.Windows.Input.ICommand OkButtonHit { get; } = new Command(() => { });
        }

        /// <summary>
        /// Searches depth first through LogicalChildren, checking an element before its children,
        /// and returns the first match or null.
        /// </summary>
        static T Descendant<T>(Element element, Func<T, bool> match) where T : Element
        {
            if (element is T found && match(found))
            {
                return found;
            }
            return element.LogicalChildren.Select(o => Descendant(o, match)).FirstOrDefault(o => o != null);
        }

        // The Kanji app's details page for 木, opened as the grid opens it, on input: 木's strokes and admin mode.
        static TangoApp OpenTreeDetails()
        {
            var app = new TangoApp(AppType.Kanji);
            // Gives the 木 word its strokes and rels so the Rels and QA tools have data; only the
            // row with FIRSTSINGLEKJ = 1 is changed.
            Wait(DB.ExecuteAsync($"UPDATE W SET CORDS = '{TreeCords}', RELS = '{TreeRels}' WHERE KJ = '木' AND FIRSTSINGLEKJ = 1"));
            Wait(DB.ExecuteAsync("UPDATE SETTINGS SET ADMINMODE = 1"));
            // Pushed without animation.
            UiLoop.Invoke(() => app.Page.Navigation.PushAsync(new KanjiDetailsPage(-1, "木"), false));
            app.WaitFor(s => s.Contains("== KanjiDetailsPage =="));
            return app;
        }

        static void OpenNewJisho(TangoApp app, JParserViewModel parser)
        {
            UiLoop.Invoke(() => app.Page.Navigation.PushAsync(new NewJishoView(parser)));
            app.WaitFor(s => s.Contains("== NewJishoView =="));
        }

        // The kanji (0) or kana (1) entry of the u-verb line.
        static int UVerbEntry(TangoApp app, int which) => FindAfter(app, "label \"u Verb:\"", "entry") + which;

        static string Open(Func<Page> page) => Open(new TangoApp(AppType.ForMe), page);

        /// <summary>
        /// Waits for the UI loop to go idle after the push, so the page is built and bound before
        /// it is rendered.
        /// </summary>
        static string Open(TangoApp app, Func<Page> page)
        {
            UiLoop.Invoke(() => app.Page.Navigation.PushAsync(page()));
            UiLoop.WaitIdle(300);
            return app.Render();
        }

        // Draws one touch on the cord editor's writing view where the dot should go (cords are 0-1000 of the
        // view's width, measured from the view's offsets as the Android renderer measures them).
        static void PlaceDot(TangoApp app, int x, int y)
        {
            var write = Descendant<Shared.Controls.WriteView>(app.Page, o => true);
            // Cords run from 0 to 1000 across the view, so one cord unit is a thousandth of its
            // width; in a view 400 wide, x 500 lands 200 right of XOffSet.
            double unit = write.Width / 1000;
            app.Screen.Draw(app.Find("writing view"), new[] { new Point(x * unit + write.XOffSet + 0.01, y * unit + write.YOffSet + 0.01) });
        }

        List<WritingData> StoredWritingData()
        {
            var store = server.Services.GetRequiredService<ServerStore>();
            // The private writingDatas list is read by reflection because no endpoint returns
            // every stored writing entry.
            var list = (List<WritingData>)typeof(ServerStore).GetField("writingDatas", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(store);
            lock (list)
            {
                // Returns a copy, so the caller can enumerate it while the server keeps changing
                // the list.
                return list.ToList();
            }
        }

        // The number of the first item after the line holding `after` whose line holds `text`.
        static int Find(string screen, string after, string text)
        {
            // The line holding `after` is itself checked for `text`, so if it holds both, its own
            // number is returned.
            var lines = screen.Split('\n').SkipWhile(o => !o.Contains(after));
            var line = lines.First(o => o.Contains(text));
            // Takes the number between the line's first '[' and ']', for example 14 from "[14]
            // check box [ ]".
            return int.Parse(line.Substring(line.IndexOf('[') + 1, line.IndexOf(']') - line.IndexOf('[') - 1));
        }

        static int FindAfter(TangoApp app, string after, string text) => Find(app.Render(), after, text);
    }
}
