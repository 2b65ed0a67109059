/*
 * Holds one row of the Spanish verb list, a verb with its English meaning. Tapping the row opens
 * that verb's chart through the parent view model.
 */
using System.Windows.Input;
using GalaSoft.MvvmLight;
using Microsoft.Maui.Controls;

namespace Shared.Pages.AppSpecific.SpanishVerbs
{
    public class VerbListRowData : ViewModelBase
    {
        readonly VerbListViewModel parent;

        public VerbListRowData(VerbListViewModel parent, string verb, string english)
        {
            this.parent = parent;
            Verb = verb;
            English = english;

            // the list's blank separator row shows nothing and opens nothing
            IsVisible = verb != "";
        }

        string verb;
        public string Verb { get => verb; set => Set(ref verb, value); }

        string english;
        public string English { get => english; set => Set(ref english, value); }

        bool isVisible;
        public bool IsVisible { get => isVisible; set => Set(ref isVisible, value); }

        /// <summary>
        /// A new Command is built each time the property is read. The IsVisible check is what keeps
        /// hidden rows from calling SegueToVerbChart.
        /// </summary>
        public ICommand ButtonHit => new Command(async () =>
        {
            if (IsVisible)
            {
                await parent.SegueToVerbChart(Verb);
            }
        });
    }
}
