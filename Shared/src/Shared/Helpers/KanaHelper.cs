namespace Shared.Helpers;

public static class KanaHelper
{
    /// <summary>
    /// 0x60 (96): あ U+3042 + 96 = ア U+30A2. ぁ..ゖ lines up with ァ..ヶ.
    /// </summary>
    private const int HiraToKataOffset = 'ァ' - 'ぁ';

    /**
     * True for a kanji: the CJK ideographs and the marks written as kanji (々 〆 〇).
     * */
    public static bool IsKanji(char c)
    {
        // Tests one UTF-16 char, so a kanji outside the BMP arrives as two surrogates and counts
        // as kana.
        return (c >= '\u4E00' && c <= '\u9FFF')
            || (c >= '\u3400' && c <= '\u4DBF')
            || (c >= '\uF900' && c <= '\uFAFF')
            || c == '々' || c == '〆' || c == '〇';
    }

    /**
     * True for kana.  The furigana code treats every character that is not kana as a kanji,
     * so punctuation, spaces and latin letters count as kana here too: only kanji are not.
     * */
    public static bool IsKana(char c)
    {
        return !IsKanji(c);
    }

    /**
     * True if the word is written with exactly one kanji (e.g. 聞く, 山)
     * */
    public static bool IsSingleKjWord(string s)
    {
        return !string.IsNullOrEmpty(s) && s.Count(IsKanji) == 1;
    }

    /**
     * The kanji of the string (e.g. 聞き取る -> 聞取)
     * */
    public static string StringWithoutKanas(string s)
    {
        return new string((s ?? "").Where(IsKanji).ToArray());
    }

    /**
     * The string without its kanji (e.g. 聞きとる -> きとる)
     * */
    public static string StringWithoutKanjis(string s)
    {
        return new string((s ?? "").Where(o => !IsKanji(o)).ToArray());
    }

    public static string ConvertHiraToKata(string s)
    {
        // Characters outside the mapped ranges pass through unchanged.
        return new string((s ?? "").Select(o => (o >= 'ぁ' && o <= 'ゖ') || o == 'ゝ' || o == 'ゞ' ? (char)(o + HiraToKataOffset) : o).ToArray());
    }

    public static string ConvertKataToHira(string s)
    {
        // ヽ and ヾ map back to ゝ and ゞ. Other characters are unchanged.
        return new string((s ?? "").Select(o => (o >= 'ァ' && o <= 'ヶ') || o == 'ヽ' || o == 'ヾ' ? (char)(o - HiraToKataOffset) : o).ToArray());
    }
}
