/*
 * Lists the app variants; Build pairs each AppType with an iOS or Android build, plus NA.
 */
namespace Shared
{
    public enum AppType
    {
        ForMe,
        Gram,
        Kanji,
        Korean,
        SpanVerbs
    }

    public enum Build
    {
        NA,
        GramIOS,
        GramAndroid,
        KanjiIOS,
        KanjiAndroid,
        KoreanIOS,
        KoreanAndroid,
        SpanVerbsIOS,
        SpanVerbsAndroid,
        ForMeIOS,
        ForMeAndroid,
    }
}
