/*
 * Display modes for the Spanish verb chart: blank, or one verb's indicative.
 */
namespace Shared.Pages.AppSpecific.SpanishVerbs
{
    public enum VerbChartMode
    {
        Blank,
        SingleVerb_Indicative
    }
}
