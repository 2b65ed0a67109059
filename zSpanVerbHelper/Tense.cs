namespace zSpanVerbHelper
{
    // The simple tenses of the indicative that the verb chart shows, in chart order.
    public enum Tense
    {
        Present,
        Preterite,
        Imperfect,
        Future,
        Conditional
    }
}
