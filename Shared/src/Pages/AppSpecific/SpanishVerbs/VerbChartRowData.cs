/*
 * Holds the display data for one row of a verb chart: a title, a subtitle and six conjugated
 * forms. Each is a bindable FormattedString whose setter raises PropertyChanged through
 * MvvmLight's Set only when the value changes. VerbChartViewModel builds one row per tense from
 * the conjugator's string array, and every row starts visible.
 */
using GalaSoft.MvvmLight;
using Microsoft.Maui.Controls;

namespace Shared.Pages.AppSpecific.SpanishVerbs
{
    /// <summary>
    /// One tense of the verb chart, as VerbChartSixConj shows it:
    /// Tense1..Tense3 are yo, tú, él/ella/usted; Tense4..Tense6 are nosotros, vosotros, ellos/ellas/ustedes.
    /// </summary>
    public class VerbChartRowData : ViewModelBase
    {
        /// <summary>
        /// forms must hold at least six entries; a shorter array throws IndexOutOfRangeException,
        /// and entries past index 5 are ignored. Each string becomes a FormattedString through its
        /// implicit conversion.
        /// </summary>
        public VerbChartRowData(string title, string subTitle, string[] forms)
        {
            Title = title;
            SubTitle = subTitle;
            Tense1 = forms[0];
            Tense2 = forms[1];
            Tense3 = forms[2];
            Tense4 = forms[3];
            Tense5 = forms[4];
            Tense6 = forms[5];
            IsVisible = true;
        }

        FormattedString title;
        public FormattedString Title { get => title; set => Set(ref title, value); }

        FormattedString subTitle;
        public FormattedString SubTitle { get => subTitle; set => Set(ref subTitle, value); }

        FormattedString tense1;
        public FormattedString Tense1 { get => tense1; set => Set(ref tense1, value); }

        FormattedString tense2;
        public FormattedString Tense2 { get => tense2; set => Set(ref tense2, value); }

        FormattedString tense3;
        public FormattedString Tense3 { get => tense3; set => Set(ref tense3, value); }

        FormattedString tense4;
        public FormattedString Tense4 { get => tense4; set => Set(ref tense4, value); }

        FormattedString tense5;
        public FormattedString Tense5 { get => tense5; set => Set(ref tense5, value); }

        FormattedString tense6;
        public FormattedString Tense6 { get => tense6; set => Set(ref tense6, value); }

        bool isVisible;
        public bool IsVisible { get => isVisible; set => Set(ref isVisible, value); }
    }
}
