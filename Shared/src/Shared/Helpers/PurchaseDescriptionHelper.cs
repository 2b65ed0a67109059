/*
 * Builds the plain-text summary shown with a purchase offer: what one level contains, followed by
 * fixed totals for all levels. GetLevelCounts chooses the builder from the Gram, Kanji and Korean
 * app flags. Each builder returns a newline-formatted bullet list, except Korean, which returns an
 * empty string.
 */
namespace Shared.Helpers
{
    public static class PurchaseDescriptionHelper
    {
        /// <summary>
        /// Flags are checked in the order Gram, Kanji, Korean, and if none is set the result is an
        /// empty string.
        /// </summary>
        public static string GetLevelCounts(int levelNum)
        {
            string levelCountStr = "";

            if (Global.IsGram)
            {
                levelCountStr = GetGramLevelCounts(levelNum);
            }
            else if (Global.IsKanji)
            {
                levelCountStr = GetKanjiLevelCounts(levelNum);
            }
            else if (Global.IsKorean)
            {
                levelCountStr = GetKoreanLevelCounts(levelNum);
            }

            return levelCountStr;
        }

        private static string GetKanjiLevelCounts(int levelNum)
        {
            string kLevelCountStr = "";

            // Levels outside 1 to 5 get zero lessons and zero kanji, so the level section still
            // prints, but with zeros.
            int levelLessons = levelNum switch
            {
                5 => 534,
                4 => 217,
                3 => 345,
                2 => 95,
                1 => 66,
                _ => 0,
            };

            int levelKanji = levelNum switch
            {
                5 => 1135,
                4 => 378,
                3 => 368,
                2 => 145,
                1 => 110,
                _ => 0,
            };


            kLevelCountStr += $"Level {levelNum} includes:\n";
            kLevelCountStr += $"\n";
            kLevelCountStr += $" • {levelLessons} Lessons\n";
            kLevelCountStr += $" • {levelKanji} Kanji\n";
            // The word count is derived at four per lesson, e.g. level 2 has 95 lessons, giving
            // 380 words. The all-levels word total below is a fixed figure rather than computed
            // this way.
            kLevelCountStr += $" • {levelLessons * 4} Words\n";
            kLevelCountStr += $"\n";

            kLevelCountStr += $"\n";
            kLevelCountStr += $"All Levels includes:\n";
            kLevelCountStr += $"\n";
            // These totals are literal constants and do not depend on levelNum.
            kLevelCountStr += $" • {1257} Lessons\n";
            kLevelCountStr += $" • {2136} Kanji (All Jouyou Kanji)\n";
            kLevelCountStr += $" • {5028} Words\n";


            return kLevelCountStr;


        }

        private static string GetKoreanLevelCounts(int levelNum)
        {
            // Always empty, so GetLevelCounts shows no contents for the Korean app.
            return "";
        }

        /// <summary>
        /// Levels 1 and 2 describe the hiragana and katakana sets, and levels 3 to 7 list their own
        /// contents. Any other level number adds no level section, leaving only the all-levels
        /// block after two blank lines.
        /// </summary>
        private static string GetGramLevelCounts(int levelNum)
        {
            string lang = "";

            switch (levelNum)
            {
                case 1:
                    lang += "The hiragana lessons include:\n\n";
                    lang += "  • 26 Lessons \n";
                    lang += "  • 71 Writing Exercises\n";
                    lang += "  • 46 Base Characters\n";
                    lang += "  • 25 Diacritics\n";
                    lang += "  • 36 Digraphs\n";
                    break;
                case 2:
                    lang += "The katakana lessons include:\n\n";
                    lang += "  • 26 Lessons \n";
                    lang += "  • 71 Writing Exercises\n";
                    lang += "  • 46 Base Characters\n";
                    lang += "  • 25 Diacritics\n";
                    lang += "  • 36 Digraphs\n";
                    break;
                case 3:
                    lang += "Level 3 includes:\n\n";
                    lang += "  • 39 Lessons\n";
                    lang += "  • 119 New Words\n";
                    lang += "  • 43 New Kanji\n";
                    lang += "  • 16 Kanji Writing Exercises\n";
                    lang += "  • 105 Practice Sentences\n";
                    break;
                case 4:
                    lang += "Level 4 includes:\n\n";
                    lang += "  • 37 Lessons\n";
                    lang += "  • 97 New Words\n";
                    lang += "  • 47 New Kanji\n";
                    lang += "  • 16 Kanji Writing Exercises\n";
                    lang += "  • 113 Practice Sentences\n";
                    break;
                case 5:
                    lang += "Level 5 includes:\n\n";
                    lang += "  • 39 Lessons\n";
                    lang += "  • 110 New Words\n";
                    lang += "  • 62 New Kanji\n";
                    lang += "  • 16 Kanji Writing Exercises\n";
                    lang += "  • 87 Practice Sentences\n";
                    break;
                case 6:
                    lang += "Level 6 includes:\n\n";
                    lang += "  • 43 Lessons\n";
                    lang += "  • 128 New Words\n";
                    lang += "  • 46 New Kanji\n";
                    lang += "  • 16 Kanji Writing Exercises\n";
                    lang += "  • 91 Practice Sentences\n";
                    break;
                case 7:
                    lang += "Level 7 includes:\n";

                    lang += "\n";
                    lang += "  • 40 Lessons\n";
                    lang += "  • 87 New Words\n";
                    lang += "  • 49 New Kanji\n";
                    lang += "  • 20 Kanji Writing Exercises\n";
                    lang += "  • 99 Practice Sentences\n";
                    break;

            }


            // Appended for every levelNum to separate the level section from the all-levels
            // totals.
            lang += "\n\n";

            lang += "All Levels include:\n\n";

            lang += "  • 26 Hiragana Lessons\n";
            lang += "  • 26 Katakana Lessons\n";
            lang += "  • 199 Vocab & Grammar Lessons\n";
            lang += "  • 541 Words\n";
            lang += "  • 247 Kanji\n";
            lang += "  • 84 Kanji Writing Exercises\n";
            lang += "  • 495 Practice Sentences\n";

            return lang;
        }
    }
}
