/*
 * Expands dictionary-form Japanese words into lists of conjugated forms for the auto parser.
 * GetConjsForWords sends each input word to one of four builders based on its ConjType marker:
 * u-verbs, ru-verbs, い adjectives or な adjectives. Each builder keeps or cuts the final unit of J
 * and appends fixed suffixes. Every generated form is built by NewWord, which stores the
 * conjugated text, a furigana-stripped copy, the dictionary form and an English gloss tagged with
 * the form's name. No state is kept between calls, and each call builds new lists.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Versioning;

namespace Shared.Pages.ForMe.AutoParser
{
    public static class AutoParserAutoConjer
    {
        /// <summary>
        /// Returns only the generated forms, never the input words themselves. Output follows input
        /// order, with each word's forms kept together in the order its builder lists them. A word
        /// whose ConjType matches none of the four markers adds nothing, so an empty or wholly
        /// unmatched input gives an empty list. A null list throws when ForEach is called on it.
        /// </summary>
        public static List<WebModels.AutoParser_Word> GetConjsForWords(List<WebModels.AutoParser_Word> inWords)
        {
            var returnList = new List<WebModels.AutoParser_Word>();
            inWords.ForEach(o =>
            {
                // The test is exact string equality, so a marker with extra characters or a
                // different kana falls through every branch and is dropped.
                if (o.ConjType == "う")
                    returnList.AddRange(GetUVerbConjs(o));
                else if (o.ConjType == "る")
                    returnList.AddRange(GetRuVerbConjs(o));
                else if (o.ConjType == "い")
                    returnList.AddRange(GetiAdjConjs(o));
                else if (o.ConjType == "な")
                    returnList.AddRange(GetNaAdjConjs(o));
            });
            return returnList;
        }

        /// <summary>
        /// Cuts the final い and appends adjective endings to what remains. For a remainder X, the
        /// negative is Xくない, the past is Xかった and the adverbial form is Xく. The stem entry appends
        /// an empty string, so its J is just the cut word.
        /// </summary>
        private static List<WebModels.AutoParser_Word> GetiAdjConjs(WebModels.AutoParser_Word inWord)
        {
            // Length and cut use TrueLength and TrueSubString, so "last unit" means what those
            // helpers count. This can differ from UTF-16 chars when J carries bracketed readings.
            var inWordNoEnding = inWord.J.TrueSubString(0, inWord.J.TrueLength() - 1);

            return new List<WebModels.AutoParser_Word>()
            {
                NewWord(inWordNoEnding + "くない", inWord.J, inWord.Eng, "neg"),
                NewWord(inWordNoEnding + "かった", inWord.J, inWord.Eng, "past"),
                NewWord(inWordNoEnding + "くなかった", inWord.J, inWord.Eng, "past neg"),
                NewWord(inWordNoEnding + "くて", inWord.J, inWord.Eng, "て"),
                NewWord(inWordNoEnding + "くて", inWord.J, inWord.Eng, "て"),
                NewWord(inWordNoEnding + "く", inWord.J, inWord.Eng, "く (for なる)"),
                NewWord(inWordNoEnding + "", inWord.J, inWord.Eng, "stem (for すぎる)"),
                NewWord(inWordNoEnding + "そう", inWord.J, inWord.Eng, "appears that"),
            };
        }

        /// <summary>
        /// Keeps J whole, because this builder has no ending to remove. It appends only な for
        /// noun-modifying use and に for use before なる.
        /// </summary>
        private static List<WebModels.AutoParser_Word> GetNaAdjConjs(WebModels.AutoParser_Word inWord)
        {
            return new List<WebModels.AutoParser_Word>()
            {
                NewWord(inWord.J + "な", inWord.J, inWord.Eng, "noun modifying"),
                NewWord(inWord.J + "に", inWord.J, inWord.Eng, " (for なる)"),
            };
        }

        /// <summary>
        /// Cuts the last unit and appends each suffix straight to the stem, with no row shifting. A
        /// few entries (ん, hearsay そう, よう) append to the full dictionary form instead. As a result,
        /// the hearsay form keeps the final る while the "appears that" form drops it.
        /// </summary>
        private static List<WebModels.AutoParser_Word> GetRuVerbConjs(WebModels.AutoParser_Word inWord)
        {
            var inWordNoEnding = inWord.J.TrueSubString(0, inWord.J.TrueLength() - 1);
            return new List<WebModels.AutoParser_Word>() {
                    NewWord(inWordNoEnding + "ます", inWord.J, inWord.Eng, "present formal"),
                    NewWord(inWordNoEnding + "ません", inWord.J, inWord.Eng, "present negative formal"),
                    NewWord(inWordNoEnding + "ました", inWord.J, inWord.Eng, "past formal"),
                    NewWord(inWordNoEnding + "ませんでした", inWord.J, inWord.Eng, "past negative formal"),
                    NewWord(inWordNoEnding + "ましょう", inWord.J, inWord.Eng, "lets"),
                    NewWord(inWordNoEnding + "て", inWord.J, inWord.Eng, "て"),
                    NewWord(inWordNoEnding + "に", inWord.J, inWord.Eng, "に (for iku etc)"),
                    NewWord(inWordNoEnding + "ない", inWord.J, inWord.Eng, "neg"),
                    NewWord(inWordNoEnding + "た", inWord.J, inWord.Eng, "short past"),
                    NewWord(inWordNoEnding + "なかった", inWord.J, inWord.Eng, "short past neg"),
                    NewWord(inWordNoEnding + "たい", inWord.J, inWord.Eng, "want to"),
                    NewWord(inWordNoEnding + "たくない", inWord.J, inWord.Eng, "doesn't want to"),
                    NewWord(inWordNoEnding + "たかった", inWord.J, inWord.Eng, "wanted to"),
                    NewWord(inWordNoEnding + "たり", inWord.J, inWord.Eng, "list of actions"),
                    NewWord(inWordNoEnding + "なければ", inWord.J, inWord.Eng, "need to"),
                    NewWord(inWordNoEnding + "", inWord.J, inWord.Eng, "verb stem"),
                    NewWord(inWord.J + "ん", inWord.J, inWord.Eng, "explanation, emphasis"),
                    NewWord(inWordNoEnding + "たところ", inWord.J, inWord.Eng, "just finished doing"),
                    NewWord(inWordNoEnding + "そう", inWord.J, inWord.Eng, "appears that"),
                    NewWord(inWord.J + "そう", inWord.J, inWord.Eng, "I hear that"),
                    NewWord(inWordNoEnding + "たら", inWord.J, inWord.Eng, "conditional - if you.., when.., after.."),
                    NewWord(inWordNoEnding + "れます", inWord.J, inWord.Eng, "can do"),
                    NewWord(inWordNoEnding + "れません", inWord.J, inWord.Eng, "can't do"),
                    NewWord(inWordNoEnding + "られる", inWord.J, inWord.Eng, "bothered by (pres inform)"),
                    NewWord(inWordNoEnding + "られない", inWord.J, inWord.Eng, "bothered by (pres inform neg)"),
                    NewWord(inWordNoEnding + "られた", inWord.J, inWord.Eng, "bothered by (past inform)"),
                    NewWord(inWordNoEnding + "られなかった", inWord.J, inWord.Eng, "bothered by (past inform neg)"),
                    NewWord(inWordNoEnding + "られて", inWord.J, inWord.Eng, "bothered by (te)"),
                    NewWord(inWordNoEnding + "られます", inWord.J, inWord.Eng, "bothered by (pres form)"),
                    NewWord(inWordNoEnding + "られません", inWord.J, inWord.Eng, "bothered by (pres form neg)"),
                    NewWord(inWordNoEnding + "られました", inWord.J, inWord.Eng, "bothered by (past form)"),
                    NewWord(inWordNoEnding + "られませんでした", inWord.J, inWord.Eng, "bothered by (past form neg)"),
                    NewWord(inWordNoEnding + "られる", inWord.J, inWord.Eng, "potential or passive"),
                    NewWord(inWord.J + "よう", inWord.J, inWord.Eng, "It seems that"),
                    NewWord(inWordNoEnding + "れば", inWord.J, inWord.Eng, "conditional - if you.."),
                    NewWord(inWordNoEnding + "ながら", inWord.J, inWord.Eng, "while doing.."),
                    NewWord(inWordNoEnding + "たら", inWord.J, inWord.Eng, "when doing.. / after doing.."),
                    NewWord(inWordNoEnding + "よう", inWord.J, inWord.Eng, "volitional - let's do.."),
                    NewWord(inWordNoEnding + "よっ", inWord.J, inWord.Eng, "volitional casual - let's do.."),
                    NewWord(inWordNoEnding + "ちゃう", inWord.J, inWord.Eng, "finish by accident casual (しまう but casual)"),
                    NewWord(inWordNoEnding + "ちゃった", inWord.J, inWord.Eng, "finished by accident casual (しまう but casual)"),
                    NewWord(inWordNoEnding + "ちゃったん", inWord.J, inWord.Eng, "finished by accident explanation casual (しまう but casual)"),
                    };
        }

        /// <summary>
        /// Each form is the stem (J minus its last unit) plus a kana picked from that last unit,
        /// plus a fixed suffix. Five lookup chains map the ending to its a-, i-, e- and o-row kana
        /// and to the sound-change kana used before て and た. For an ending of む they give ま, み, め,
        /// も and ん; with teEnding で and tEnding だ, the て form is stem+んで and the past is stem+んだ.
        /// An ending outside the nine listed leaves every chain empty, so those forms fall back to
        /// stem plus suffix.
        /// </summary>
        private static List<WebModels.AutoParser_Word> GetUVerbConjs(WebModels.AutoParser_Word inWord)
        {
            var inWordNoEnding = inWord.J.TrueSubString(0, inWord.J.TrueLength() - 1);
            // Takes the single last unit; every chain below tests this value.
            var inWordEnding = inWord.J.TrueSubString(inWord.J.TrueLength() - 1, 1);

            var aDanEnding = inWordEnding == "く" ? "か" : inWordEnding == "す" ? "さ" : inWordEnding == "つ" ? "た" : inWordEnding == "ぬ" ? "な" : inWordEnding == "む" ? "ま" : inWordEnding == "る" ? "ら" : inWordEnding == "ぐ" ? "が" : inWordEnding == "ぶ" ? "ば" : inWordEnding == "う" ? "わ" : "";
            var iDanEnding = inWordEnding == "く" ? "き" : inWordEnding == "す" ? "し" : inWordEnding == "つ" ? "ち" : inWordEnding == "ぬ" ? "に" : inWordEnding == "む" ? "み" : inWordEnding == "る" ? "り" : inWordEnding == "ぐ" ? "ぎ" : inWordEnding == "ぶ" ? "び" : inWordEnding == "う" ? "い" : "";
            var eDanEnding = inWordEnding == "く" ? "け" : inWordEnding == "す" ? "せ" : inWordEnding == "つ" ? "て" : inWordEnding == "ぬ" ? "ね" : inWordEnding == "む" ? "め" : inWordEnding == "る" ? "れ" : inWordEnding == "ぐ" ? "げ" : inWordEnding == "ぶ" ? "べ" : inWordEnding == "う" ? "え" : "";
            var oDanEnding = inWordEnding == "く" ? "こ" : inWordEnding == "す" ? "そ" : inWordEnding == "つ" ? "と" : inWordEnding == "ぬ" ? "の" : inWordEnding == "む" ? "も" : inWordEnding == "る" ? "ろ" : inWordEnding == "ぐ" ? "ご" : inWordEnding == "ぶ" ? "ぼ" : inWordEnding == "う" ? "お" : "";
            // The sound-change kana before て and た. す maps to し, so its て form is stem+して. く and ぐ
            // both give い, which pairs with teEnding to make いて and いで. つ, る and う give っ; ぬ, む
            // and ぶ give ん.
            var SmallUEnding = inWordEnding == "く" ? "い" : inWordEnding == "す" ? "し" : inWordEnding == "つ" ? "っ" : inWordEnding == "ぬ" ? "ん" : inWordEnding == "む" ? "ん" : inWordEnding == "る" ? "っ" : inWordEnding == "ぐ" ? "い" : inWordEnding == "ぶ" ? "ん" : inWordEnding == "う" ? "っ" : "";

            // The voiced endings む, ぶ, ぬ and ぐ take で and だ; all others take て and た. teEnding
            // also decides between じゃう and ちゃう in the last three entries.
            var teEnding = inWordEnding == "む" || inWordEnding == "ぶ" || inWordEnding == "ぬ" || inWordEnding == "ぐ" ? "で" : "て";
            var tEnding = inWordEnding == "む" || inWordEnding == "ぶ" || inWordEnding == "ぬ" || inWordEnding == "ぐ" ? "だ" : "た";


            // J can contain bracketed readings, so this matches the annotated spelling of 行く. That
            // verb takes っ in place of the い that the く chain would give, so its て, た, たり and たら
            // forms use っ.
            if (inWord.J.EndsWith("行[い]く"))
            {
                //Special(small っ) verb
                SmallUEnding = "っ";
            }

            // Entries whose label or J repeat are all kept: たら appears twice with different
            // glosses. Callers therefore get one element per line here, not one per distinct J.
            // The volitional form is stem + o-row kana + う; for an ending of む, that gives
            // stem+もう.
            return new List<WebModels.AutoParser_Word>() {
                    NewWord(inWordNoEnding + iDanEnding + "ます", inWord.J, inWord.Eng, "present formal"),
                    NewWord(inWordNoEnding + iDanEnding + "ません", inWord.J, inWord.Eng, "present negative formal"),
                    NewWord(inWordNoEnding + iDanEnding + "ました", inWord.J, inWord.Eng, "past formal"),
                    NewWord(inWordNoEnding + iDanEnding + "ませんでした", inWord.J, inWord.Eng, "past negative formal"),
                    NewWord(inWordNoEnding + iDanEnding + "ましょう", inWord.J, inWord.Eng, "lets"),
                    NewWord(inWordNoEnding + SmallUEnding + teEnding, inWord.J, inWord.Eng, "て"),
                    NewWord(inWordNoEnding + iDanEnding + "に", inWord.J, inWord.Eng, "に (for iku etc)"),
                    NewWord(inWordNoEnding + aDanEnding + "ない", inWord.J, inWord.Eng, "neg"),
                    NewWord(inWordNoEnding + SmallUEnding + tEnding, inWord.J, inWord.Eng, "short past"),
                    NewWord(inWordNoEnding + iDanEnding + "たい", inWord.J, inWord.Eng, "want to"),
                    NewWord(inWordNoEnding + iDanEnding + "たくない", inWord.J, inWord.Eng, "doesn't want to"),
                    NewWord(inWordNoEnding + iDanEnding + "たかった", inWord.J, inWord.Eng, "wanted to"),
                    NewWord(inWordNoEnding + SmallUEnding + tEnding + "り", inWord.J, inWord.Eng, "list of actions"),
                    NewWord(inWordNoEnding + aDanEnding + "なければ", inWord.J, inWord.Eng, "need to"),
                    NewWord(inWordNoEnding + iDanEnding + "", inWord.J, inWord.Eng, "verb stem with (i) ending"),
                    NewWord(inWord.J + "ん", inWord.J, inWord.Eng, "explanation, emphasis"),
                    NewWord(inWordNoEnding + eDanEnding + "ます", inWord.J, inWord.Eng, "can do masu"),
                    NewWord(inWordNoEnding + eDanEnding + "ません", inWord.J, inWord.Eng, "can do masu"),
                    NewWord(inWordNoEnding + SmallUEnding + tEnding + "ところ", inWord.J, inWord.Eng, "just finished doing"),
                    NewWord(inWordNoEnding + iDanEnding + "そう", inWord.J, inWord.Eng, "appears that"),
                    NewWord(inWord.J + "そう", inWord.J, inWord.Eng, "I hear that"),
                    NewWord(inWordNoEnding + SmallUEnding + tEnding + "ら", inWord.J, inWord.Eng, "conditional - if you.., when.., after.."),
                    NewWord(inWordNoEnding + aDanEnding + "れる", inWord.J, inWord.Eng, "bothered by (pres inform)"),
                    NewWord(inWordNoEnding + aDanEnding + "れない", inWord.J, inWord.Eng, "bothered by (pres inform neg)"),
                    NewWord(inWordNoEnding + aDanEnding + "れた", inWord.J, inWord.Eng, "bothered by (past inform)"),
                    NewWord(inWordNoEnding + aDanEnding + "れなかった", inWord.J, inWord.Eng, "bothered by (past inform neg)"),
                    NewWord(inWordNoEnding + aDanEnding + "れて", inWord.J, inWord.Eng, "bothered by (te)"),
                    NewWord(inWordNoEnding + aDanEnding + "れます", inWord.J, inWord.Eng, "bothered by (pres form)"),
                    NewWord(inWordNoEnding + aDanEnding + "れません", inWord.J, inWord.Eng, "bothered by (pres form neg)"),
                    NewWord(inWordNoEnding + aDanEnding + "れました", inWord.J, inWord.Eng, "bothered by (past form)"),
                    NewWord(inWordNoEnding + aDanEnding + "れませんでした", inWord.J, inWord.Eng, "bothered by (past form neg)"),
                    NewWord(inWord.J + "よう", inWord.J, inWord.Eng, "It seems that"),
                    NewWord(inWordNoEnding + eDanEnding + "ば", inWord.J, inWord.Eng, "conditional - if you.."),
                    NewWord(inWordNoEnding + iDanEnding + "ながら", inWord.J, inWord.Eng, "while doing.."),
                    NewWord(inWordNoEnding + SmallUEnding + tEnding + "ら", inWord.J, inWord.Eng, "when doing.. / after doing.."),
                    NewWord(inWordNoEnding + oDanEnding + "う", inWord.J, inWord.Eng, "volitional - let's do.."),
                    NewWord(inWordNoEnding + oDanEnding + "っ", inWord.J, inWord.Eng, "volitional casual - let's do.."),
                    NewWord(inWordNoEnding + SmallUEnding + (teEnding == "で" ? "じゃう" : "ちゃう"), inWord.J, inWord.Eng, "finish by accident casual (しまう but casual)"),
                    NewWord(inWordNoEnding + SmallUEnding + (teEnding == "で" ? "じゃった" : "ちゃった"), inWord.J, inWord.Eng, "finished by accident casual (しまう but casual)"),
                    NewWord(inWordNoEnding + SmallUEnding + (teEnding == "で" ? "じゃったん" : "ちゃったん"), inWord.J, inWord.Eng, "finished by accident explanation casual (しまう but casual)")
                    };
        }

        /// <summary>
        /// Builds one output word. J keeps the conjugated text as given, Inf holds the dictionary
        /// form, and Eng joins the base gloss with the form name in parentheses. For example, a
        /// gloss "drink" and the form "neg" give "drink (neg)".
        /// </summary>
        private static WebModels.AutoParser_Word NewWord(string j, string inf, string infEng, string conjTypeEng)
        {
            // JNorm is whatever FuriganaHelper.KanjiFromFuriganaString returns for the conjugated
            // text.
            var jNorm = Helpers.FuriganaHelper.KanjiFromFuriganaString(j);
            // Falls back to the raw text when the helper returns null or empty. So JNorm is never
            // empty unless j itself is.
            if (string.IsNullOrEmpty(jNorm)) jNorm = j;

            return new WebModels.AutoParser_Word()
            {
                J = j,
                JNorm = jNorm,
                Inf = inf,
                Eng = infEng + " (" + conjTypeEng + ")",
            };
        }
    }
}
