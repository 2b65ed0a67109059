/*
 * Backs a page that takes a word in two spellings and stores one server entry for each conjugated
 * form. For u-verbs, ru-verbs and い adjectives, a command runs the matching Add method on a
 * thread-pool thread. That method cuts the last character from the typed spellings, appends a
 * fixed list of endings and passes each result to VerifyWordInCloud. VerifyWordInCloud posts a
 * KanjiFixer_Jisho entry and adds any returned record to Global.jishosWithFreq. Once the list is
 * sent, the parent JParserViewModel reloads its word list and the page is popped. A second set of
 * test fields lets a single entry be added exactly as typed through AddButtonHit.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using GalaSoft.MvvmLight.Command;
using Microsoft.Maui.Controls;

namespace Shared.Pages.ForMe.JParser
{
    public class NewJishoViewModel : ViewModel
    {
        #region private

        /// <summary>
        /// The parent view model, set in the constructor. Both the Add methods and AddButtonHit
        /// call its GetNextWordList(false) before closing this page.
        /// </summary>
        JParserViewModel jParserViewModel;

        #endregion

        #region Constructors

        public NewJishoViewModel(INavigation navigation, JParserViewModel jParserViewModel) : base(navigation)
        {
            this.jParserViewModel = jParserViewModel;
        }

        #endregion

        /// <summary>
        /// Each read of these properties builds a new Command. The work goes through Task.Run
        /// because the Add methods block on server calls; the await only makes the command finish
        /// once that work has ended.
        /// </summary>
        public ICommand AddUVerbHit => new Command(async () => { await Task.Run(() => AddUVerb()); });

        public ICommand AddRuVerbHit => new Command(async () => { await Task.Run(() => AddRuVerb()); });

        public ICommand AddiAdjHit => new Command(async () => { await Task.Run(() => AddiAdj()); });

        #region public

        /// <summary>
        /// The Kj values are optional and feed Kj_BBSV; the K values are required and feed K_BBSV.
        /// ConjEng is one English gloss shared by every entry that a single Add sends.
        /// </summary>
        public string UVerbKj { get => uVerbKj; set => Set(ref uVerbKj, value); }
        public string UVerbK { get => uVerbK; set => Set(ref uVerbK, value); }
        public string RuVerbKj { get => ruVerbKj; set => Set(ref ruVerbKj, value); }
        public string RuVerbK { get => ruVerbK; set => Set(ref ruVerbK, value); }
        public string IAdjKj { get => iAdjKj; set => Set(ref iAdjKj, value); }
        public string IAdjK { get => iAdjK; set => Set(ref iAdjK, value); }
        public string ConjEng { get => conjEng; set => Set(ref conjEng, value); }

        #endregion

        #region private

        private string uVerbKj;
        private string uVerbK;
        private string ruVerbKj;
        private string ruVerbK;
        private string iAdjKj;
        private string iAdjK;
        private string conjEng;
        private string kEntryTest;
        private string engEntryTest;
        private string typeEntryTest;
        /// <summary>
        /// Starts as an empty string, while the other test fields start as null.
        /// </summary>
        private string kjEntryTest = "";

        /// <summary>
        /// Needs both UVerbK and ConjEng. If either is empty, the method returns before any server
        /// call and the page stays open.
        /// </summary>
        private void AddUVerb()
        {
            if (string.IsNullOrEmpty(UVerbK)) return;
            if (string.IsNullOrEmpty(ConjEng)) return;

            // Plain Substring works on UTF-16 chars, so the last char of the K spelling selects
            // all the endings below. An empty UVerbKj gives an empty Kj stem, which
            // VerifyWordInCloud turns into an empty Kj_BBSV for every entry.
            var UVerbKRight = UVerbK.Substring(UVerbK.Length - 1, 1);
            var UVerbKjBeginning = string.IsNullOrEmpty(UVerbKj) ? "" : UVerbKj.Substring(0, UVerbKj.Length - 1);
            var UVerbKBeginning = UVerbK.Substring(0, UVerbK.Length - 1);

            // The dictionary form quoted in every entry's text: the Kj spelling when one is given,
            // otherwise the K spelling.
            var defKj = string.IsNullOrEmpty(UVerbKj) ? UVerbK : UVerbKj;

            // For a K spelling ending in く, the a-, i- and e-rows give か, き and け and the sound
            // change gives い. So the negative is stem+かない and the past is stem+いた. An ending
            // outside the nine listed gives empty strings, and each entry becomes stem plus bare
            // suffix.
            var aDanEnding = UVerbKRight == "く" ? "か" : UVerbKRight == "す" ? "さ" : UVerbKRight == "つ" ? "た" : UVerbKRight == "ぬ" ? "な" : UVerbKRight == "む" ? "ま" : UVerbKRight == "る" ? "ら" : UVerbKRight == "ぐ" ? "が" : UVerbKRight == "ぶ" ? "ば" : UVerbKRight == "う" ? "わ" : "";
            var iDanEnding = UVerbKRight == "く" ? "き" : UVerbKRight == "す" ? "し" : UVerbKRight == "つ" ? "ち" : UVerbKRight == "ぬ" ? "に" : UVerbKRight == "む" ? "み" : UVerbKRight == "る" ? "り" : UVerbKRight == "ぐ" ? "ぎ" : UVerbKRight == "ぶ" ? "び" : UVerbKRight == "う" ? "い" : "";
            var eDanEnding = UVerbKRight == "く" ? "け" : UVerbKRight == "す" ? "せ" : UVerbKRight == "つ" ? "て" : UVerbKRight == "ぬ" ? "ね" : UVerbKRight == "む" ? "め" : UVerbKRight == "る" ? "れ" : UVerbKRight == "ぐ" ? "げ" : UVerbKRight == "ぶ" ? "べ" : UVerbKRight == "う" ? "え" : "";
            var SmallUEnding = UVerbKRight == "く" ? "い" : UVerbKRight == "す" ? "し" : UVerbKRight == "つ" ? "っ" : UVerbKRight == "ぬ" ? "ん" : UVerbKRight == "む" ? "ん" : UVerbKRight == "る" ? "っ" : UVerbKRight == "ぐ" ? "い" : UVerbKRight == "ぶ" ? "ん" : UVerbKRight == "う" ? "っ" : "";

            var teEnding = UVerbKRight == "む" || UVerbKRight == "ぶ" || UVerbKRight == "ぬ" || UVerbKRight == "ぐ" ? "で" : "て";
            var tEnding = UVerbKRight == "む" || UVerbKRight == "ぶ" || UVerbKRight == "ぬ" || UVerbKRight == "ぐ" ? "だ" : "た";

            // Each call makes one blocking server request, so the entries are sent one at a time
            // in this order. The Kj and K stems always receive the same ending.
            VerifyWordInCloud(UVerbKjBeginning, UVerbKBeginning, $"{aDanEnding}ない", defKj, ConjEng, "Inf Neg");
            VerifyWordInCloud(UVerbKjBeginning, UVerbKBeginning, $"{iDanEnding}ます", defKj, ConjEng, "Pres Pos - Polite");
            VerifyWordInCloud(UVerbKjBeginning, UVerbKBeginning, $"{iDanEnding}ません", defKj, ConjEng, "Pres Neg - Polite");
            VerifyWordInCloud(UVerbKjBeginning, UVerbKBeginning, $"{iDanEnding}ましょう", defKj, ConjEng, "Lets..");
            VerifyWordInCloud(UVerbKjBeginning, UVerbKBeginning, $"{iDanEnding}に", defKj, ConjEng, "Locational");
            VerifyWordInCloud(UVerbKjBeginning, UVerbKBeginning, $"{iDanEnding}たい", defKj, ConjEng, "Want to");
            VerifyWordInCloud(UVerbKjBeginning, UVerbKBeginning, $"{iDanEnding}たくない", defKj, ConjEng, "Don't want to");
            VerifyWordInCloud(UVerbKjBeginning, UVerbKBeginning, $"{iDanEnding}すぎます", defKj, ConjEng, "Too much");
            VerifyWordInCloud(UVerbKjBeginning, UVerbKBeginning, $"{eDanEnding}る", defKj, ConjEng, "Potential");
            VerifyWordInCloud(UVerbKjBeginning, UVerbKBeginning, $"{eDanEnding}ない", defKj, ConjEng, "Potential neg");
            VerifyWordInCloud(UVerbKjBeginning, UVerbKBeginning, $"{eDanEnding}ます", defKj, ConjEng, "Potential long");
            VerifyWordInCloud(UVerbKjBeginning, UVerbKBeginning, $"{eDanEnding}ません", defKj, ConjEng, "Potential long neg");
            VerifyWordInCloud(UVerbKjBeginning, UVerbKBeginning, $"{eDanEnding}た", defKj, ConjEng, "Potential past");
            VerifyWordInCloud(UVerbKjBeginning, UVerbKBeginning, $"{eDanEnding}なかった", defKj, ConjEng, "Potential past neg");
            VerifyWordInCloud(UVerbKjBeginning, UVerbKBeginning, $"{eDanEnding}ました", defKj, ConjEng, "Potential past long");
            VerifyWordInCloud(UVerbKjBeginning, UVerbKBeginning, $"{eDanEnding}ませんでした", defKj, ConjEng, "Potential past long neg");
            VerifyWordInCloud(UVerbKjBeginning, UVerbKBeginning, $"{eDanEnding}て", defKj, ConjEng, "Potential te");
            VerifyWordInCloud(UVerbKjBeginning, UVerbKBeginning, $"{SmallUEnding}{tEnding}", defKj, ConjEng, "Past Pos");
            VerifyWordInCloud(UVerbKjBeginning, UVerbKBeginning, $"{aDanEnding}なかった", defKj, ConjEng, "Past Neg");
            VerifyWordInCloud(UVerbKjBeginning, UVerbKBeginning, $"{SmallUEnding}{tEnding}り", defKj, ConjEng, "List of actions");
            VerifyWordInCloud(UVerbKjBeginning, UVerbKBeginning, $"{iDanEnding}ました", defKj, ConjEng, "Past Pos - Polite");
            VerifyWordInCloud(UVerbKjBeginning, UVerbKBeginning, $"{iDanEnding}ませんでした", defKj, ConjEng, "Past Neg - Polite");
            VerifyWordInCloud(UVerbKjBeginning, UVerbKBeginning, $"{SmallUEnding}{teEnding}", defKj, ConjEng, "Te-form Pos");
            VerifyWordInCloud(UVerbKjBeginning, UVerbKBeginning, $"{aDanEnding}なくて", defKj, ConjEng, "Te-form Neg");
            VerifyWordInCloud(UVerbKjBeginning, UVerbKBeginning, $"{SmallUEnding}{teEnding}いる", defKj, ConjEng, "Te-form continuous - Polite");
            VerifyWordInCloud(UVerbKjBeginning, UVerbKBeginning, $"{SmallUEnding}{teEnding}いない", defKj, ConjEng, "Te-form neg continuous - Polite");
            VerifyWordInCloud(UVerbKjBeginning, UVerbKBeginning, $"{SmallUEnding}{teEnding}います", defKj, ConjEng, "Te-form continuous - Polite");
            VerifyWordInCloud(UVerbKjBeginning, UVerbKBeginning, $"{SmallUEnding}{teEnding}いません", defKj, ConjEng, "Te-form neg continuous - Polite");
            VerifyWordInCloud(UVerbKjBeginning, UVerbKBeginning, $"{SmallUEnding}{teEnding}いた", defKj, ConjEng, "Te-form past continuous");
            VerifyWordInCloud(UVerbKjBeginning, UVerbKBeginning, $"{aDanEnding}なければいけません", defKj, ConjEng, "Must do - formal");
            VerifyWordInCloud(UVerbKjBeginning, UVerbKBeginning, $"{aDanEnding}なきゃいけません", defKj, ConjEng, "Must do - semi-formal");
            VerifyWordInCloud(UVerbKjBeginning, UVerbKBeginning, $"{aDanEnding}なきゃ", defKj, ConjEng, "Must do - short");
            VerifyWordInCloud(UVerbKjBeginning, UVerbKBeginning, $"{aDanEnding}れる", defKj, ConjEng, "Passive");
            VerifyWordInCloud(UVerbKjBeginning, UVerbKBeginning, $"{aDanEnding}れて", defKj, ConjEng, "Passive て");
            VerifyWordInCloud(UVerbKjBeginning, UVerbKBeginning, $"{aDanEnding}れた", defKj, ConjEng, "Passive た");
            VerifyWordInCloud(UVerbKjBeginning, UVerbKBeginning, $"{aDanEnding}れたり", defKj, ConjEng, "Passive たり");

            // Runs once all calls above have returned, whether or not any request gave back a
            // record, and then closes the page.
            jParserViewModel.GetNextWordList(false);
            PopView();
        }

        /// <summary>
        /// Needs RuVerbK and ConjEng. No row lookup is needed here: the last character is dropped
        /// and each suffix appended as is. For example, a K spelling たべる gives stem たべ, then たべない,
        /// たべます and so on.
        /// </summary>
        private void AddRuVerb()
        {
            if (string.IsNullOrEmpty(RuVerbK)) return;
            if (string.IsNullOrEmpty(ConjEng)) return;

            var RuVerbKjBeginning = string.IsNullOrEmpty(RuVerbKj) ? "" : RuVerbKj.Substring(0, RuVerbKj.Length - 1);
            var RuVerbKBeginning = RuVerbK.Substring(0, RuVerbK.Length - 1);

            // Same choice as in AddUVerb: the Kj spelling if present, otherwise K.
            var defKj = string.IsNullOrEmpty(RuVerbKj) ? RuVerbK : RuVerbKj;

            VerifyWordInCloud(RuVerbKjBeginning, RuVerbKBeginning, "ない", defKj, ConjEng, "Inf Neg");
            VerifyWordInCloud(RuVerbKjBeginning, RuVerbKBeginning, "ます", defKj, ConjEng, "Pres Pos - Polite");
            VerifyWordInCloud(RuVerbKjBeginning, RuVerbKBeginning, "ません", defKj, ConjEng, "Pres Neg - Polite");
            VerifyWordInCloud(RuVerbKjBeginning, RuVerbKBeginning, "ましょう", defKj, ConjEng, "Lets..");
            VerifyWordInCloud(RuVerbKjBeginning, RuVerbKBeginning, "に", defKj, ConjEng, "Locational");
            VerifyWordInCloud(RuVerbKjBeginning, RuVerbKBeginning, "れる", defKj, ConjEng, "Potential neg");
            VerifyWordInCloud(RuVerbKjBeginning, RuVerbKBeginning, "られる", defKj, ConjEng, "Potential neg longer");
            VerifyWordInCloud(RuVerbKjBeginning, RuVerbKBeginning, "たい", defKj, ConjEng, "Want to");
            VerifyWordInCloud(RuVerbKjBeginning, RuVerbKBeginning, "たかった", defKj, ConjEng, "Wanted to");
            VerifyWordInCloud(RuVerbKjBeginning, RuVerbKBeginning, "たくない", defKj, ConjEng, "Don't want to");
            VerifyWordInCloud(RuVerbKjBeginning, RuVerbKBeginning, "すぎます", defKj, ConjEng, "Too much");
            VerifyWordInCloud(RuVerbKjBeginning, RuVerbKBeginning, "た", defKj, ConjEng, "Past Pos");
            VerifyWordInCloud(RuVerbKjBeginning, RuVerbKBeginning, "なかった", defKj, ConjEng, "Past Neg");
            VerifyWordInCloud(RuVerbKjBeginning, RuVerbKBeginning, "たり", defKj, ConjEng, "List of actions");
            VerifyWordInCloud(RuVerbKjBeginning, RuVerbKBeginning, "ました", defKj, ConjEng, "Past Pos - Polite");
            VerifyWordInCloud(RuVerbKjBeginning, RuVerbKBeginning, "ませんでした", defKj, ConjEng, "Past Neg - Polite");
            VerifyWordInCloud(RuVerbKjBeginning, RuVerbKBeginning, "て", defKj, ConjEng, "Te-form Pos");
            VerifyWordInCloud(RuVerbKjBeginning, RuVerbKBeginning, "なくて", defKj, ConjEng, "Te-form Neg");
            VerifyWordInCloud(RuVerbKjBeginning, RuVerbKBeginning, "ている", defKj, ConjEng, "Te-form continuous - Polite");
            VerifyWordInCloud(RuVerbKjBeginning, RuVerbKBeginning, "ていない", defKj, ConjEng, "Te-form neg continuous - Polite");
            VerifyWordInCloud(RuVerbKjBeginning, RuVerbKBeginning, "ています", defKj, ConjEng, "Te-form continuous - Polite");
            VerifyWordInCloud(RuVerbKjBeginning, RuVerbKBeginning, "ていません", defKj, ConjEng, "Te-form neg continuous - Polite");
            VerifyWordInCloud(RuVerbKjBeginning, RuVerbKBeginning, "ていた", defKj, ConjEng, "Te-form past continuous");
            VerifyWordInCloud(RuVerbKjBeginning, RuVerbKBeginning, "なければいけません", defKj, ConjEng, "Must do - formal");
            VerifyWordInCloud(RuVerbKjBeginning, RuVerbKBeginning, "なきゃいけません", defKj, ConjEng, "Must do - semi-formal");
            VerifyWordInCloud(RuVerbKjBeginning, RuVerbKBeginning, "なきゃ", defKj, ConjEng, "Must do - short");
            VerifyWordInCloud(RuVerbKjBeginning, RuVerbKBeginning, "られる", defKj, ConjEng, "Passive");
            VerifyWordInCloud(RuVerbKjBeginning, RuVerbKBeginning, "られて", defKj, ConjEng, "Passive て");
            VerifyWordInCloud(RuVerbKjBeginning, RuVerbKBeginning, "られた", defKj, ConjEng, "Passive た");
            VerifyWordInCloud(RuVerbKjBeginning, RuVerbKBeginning, "られたり", defKj, ConjEng, "Passive たり");

            jParserViewModel.GetNextWordList(false);
            PopView();
        }

        /// <summary>
        /// Only IAdjK is checked. An empty ConjEng still sends entries, which leaves the middle
        /// part of each MyAdd_Eng blank. The last character is dropped before endings such as くない
        /// and かった are added.
        /// </summary>
        private void AddiAdj()
        {
            if (string.IsNullOrEmpty(IAdjK)) return;

            var iAdjKjBeginning = string.IsNullOrEmpty(IAdjKj) ? "" : IAdjKj.Substring(0, IAdjKj.Length - 1);
            var iAdjKBeginning = IAdjK.Substring(0, IAdjK.Length - 1);

            // The dictionary form quoted in each entry, taken from Kj when given and K otherwise.
            var defKj = string.IsNullOrEmpty(IAdjKj) ? IAdjK : IAdjKj;
            VerifyWordInCloud(iAdjKjBeginning, iAdjKBeginning, "すぎます", defKj, ConjEng, "Too much");
            VerifyWordInCloud(iAdjKjBeginning, iAdjKBeginning, "くない", defKj, ConjEng, "Inf Neg");
            VerifyWordInCloud(iAdjKjBeginning, iAdjKBeginning, "く", defKj, ConjEng, "adverb");
            VerifyWordInCloud(iAdjKjBeginning, iAdjKBeginning, "くて", defKj, ConjEng, "te form");
            VerifyWordInCloud(iAdjKjBeginning, iAdjKBeginning, "かった", defKj, ConjEng, "Past Pos");
            VerifyWordInCloud(iAdjKjBeginning, iAdjKBeginning, "くなかった", defKj, ConjEng, "Past Neg");

            jParserViewModel.GetNextWordList(false);
            PopView();
        }

        /// <summary>
        /// Sends one generated form to the server and copies the stored result into the local list.
        /// Every entry is sent with Freq 1 and JishoId -1. Example: kj 食べ, k たべ, ending た, inf 食べる,
        /// eng "eat" and description "Past Pos" give Kj_BBSV 食べた, K_BBSV たべた, MyAdd_Eng "食べる - eat
        /// - Past Pos" and MyAdd_Type "食べる - inflection".
        /// </summary>
        private void VerifyWordInCloud(string kj, string k, string ending, string inf, string eng, string inflectionDesc)
        {
            var jisho = new WebModels.KanjiFixer_Jisho()
            {
                Freq = 1,
                JishoId = -1,
                Kj_BBSV = string.IsNullOrEmpty(kj) ? "" : kj + ending,
                K_BBSV = k + ending,
                MyAdd_Eng = $"{inf} - {eng} - {inflectionDesc}",
                MyAdd_Type = inf + " - inflection",
            };
            // Blocks the calling thread until the request finishes; here that is a thread-pool
            // thread reached through Task.Run. An exception rethrown by GetResult leaves this
            // method uncaught, so the Add method skips its remaining calls, the list refresh and
            // PopView.
            var s = Server.ServerHelper.AddKanjiFixer_Jisho(jisho).GetAwaiter().GetResult();

            // On a null result nothing is added to Global.jishosWithFreq, and the calling Add
            // method moves on to its next form.
            if (s is not null)
            {
                var newJisho = new SharedClasses.JishoEntry(s);
                Global.jishosWithFreq.Add(newJisho);
            }
        }

        /// <summary>
        /// Test fields for AddButtonHit; their values are sent exactly as typed, with no
        /// conjugation.
        /// </summary>
        public string KJEntryTest { get => kjEntryTest; set => Set(ref kjEntryTest, value); }
        public string KEntryTest { get => kEntryTest; set => Set(ref kEntryTest, value); }
        public string EngEntryTest { get => engEntryTest; set => Set(ref engEntryTest, value); }
        public string TypeEntryTest { get => typeEntryTest; set => Set(ref typeEntryTest, value); }

        /// <summary>
        /// Unlike the Add methods, this refreshes the parent list and pops the page only when the
        /// server returns a record. A null result leaves the page open with its fields unchanged.
        /// </summary>
        public ICommand AddButtonHit => new Command(async () =>
        {
            var jisho = new WebModels.KanjiFixer_Jisho()
            {
                JishoId = -1,
                Freq = 1,
                Kj_BBSV = KJEntryTest,
                K_BBSV = KEntryTest,
                MyAdd_Eng = EngEntryTest,
                MyAdd_Type = TypeEntryTest
            };
            // ConfigureAwait(false) lets the code after this await resume away from the original
            // context, so the list add, refresh and PopView may run on a pool thread.
            var s = await Server.ServerHelper.AddKanjiFixer_Jisho(jisho).ConfigureAwait(false);

            if (s is not null)
            {
                var newJisho = new SharedClasses.JishoEntry(s);
                Global.jishosWithFreq.Add(newJisho);

                jParserViewModel.GetNextWordList(false);
                PopView();
            }
        });

        #endregion
    }
}
