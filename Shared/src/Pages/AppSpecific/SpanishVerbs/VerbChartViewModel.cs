/*
 * Backs the chart page for one Spanish verb. The constructor sets the header and starts a
 * background load, and the rows appear later, once Global's conjugator is ready. Only the
 * indicative single-verb mode fills RowDatas; any other mode leaves it empty and gives an empty
 * subtitle. Every tense is conjugated off the UI thread, and the finished rows are added in one
 * batch on the main thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;

using Shared.Extensions;
using zSpanVerbHelper;

namespace Shared.Pages.AppSpecific.SpanishVerbs
{
    public class VerbChartViewModel
        : ViewModel
    {
        // INITIALIZE OBJECTS ===============================
        #region INITIALIZE OBJECTS

        readonly string verb;
        readonly VerbChartMode verbChartMode;

        public RangeObservableCollection<VerbChartRowData> RowDatas { get; } = new RangeObservableCollection<VerbChartRowData>();

        string title;
        public string Title { get => title; set => Set(ref title, value); }

        string subTitle;
        public string SubTitle { get => subTitle; set => Set(ref subTitle, value); }

        bool showBackButton;
        public bool ShowBackButton { get => showBackButton; set => Set(ref showBackButton, value); }

        #endregion

        // CONSTRUCTOR ======================================
        #region CONSTRUCTOR
        public VerbChartViewModel(INavigation navigation, string verb, VerbChartMode verbChartMode) : base(navigation)
        {
            this.verb = verb;
            this.verbChartMode = verbChartMode;

            Title = verb;
            SubTitle = verbChartMode == VerbChartMode.SingleVerb_Indicative ? "Indicative" : "";
            ShowBackButton = true;

            // Fire-and-forget: the constructor returns at once, and the task Task.Run returns is
            // not kept, so any exception in LoadRows goes unobserved here.
            Task.Run(LoadRows);
        }
        #endregion

        // METHODS ==========================================
        #region METHODS

        async Task LoadRows()
        {
            if (verbChartMode != VerbChartMode.SingleVerb_Indicative)
            {
                return;
            }

            // waits until Global has the Conjer loaded
            Conjer conjer = await Global.GetConjer().ConfigureAwait(false);

            // One entry for each value of Tense, in the enum's declared order, which is also the
            // order the rows appear in.
            List<(Tense tense, string[] forms)> tenses = Enum.GetValues<Tense>()
                .Select(tense => (tense, conjer.Conjugate(verb, tense)))
                .ToList();

            // RowDatas is bound to the page, so it is changed only on the main thread, and all
            // rows go in through a single AddRange call.
            MainThread.BeginInvokeOnMainThread(() =>
            {
                RowDatas.AddRange(tenses.Select(t => new VerbChartRowData(SpanishName(t.tense), t.tense.ToString(), t.forms)));
            });
        }

        /// <summary>
        /// Maps a tense to its Spanish row title. For example, Tense.Preterite gives "Pretérito",
        /// while the row's subtitle stays "Preterite". Any tense not listed falls back to its enum
        /// name.
        /// </summary>
        static string SpanishName(Tense tense)
        {
            switch (tense)
            {
                case Tense.Present:
                    return "Presente";
                case Tense.Preterite:
                    return "Pretérito";
                case Tense.Imperfect:
                    return "Imperfecto";
                case Tense.Future:
                    return "Futuro";
                case Tense.Conditional:
                    return "Condicional";
                default:
                    return tense.ToString();
            }
        }

        #endregion
    }
}
