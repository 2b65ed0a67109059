/*
 * The constructor loads every word from DB in the background and fills TangoRows on the main
 * thread. Selecting a word clears JishoRows and starts a background search of Global's in-memory
 * dictionaries, followed by server lookups. The resulting rows are shown only if that word is
 * still selected when the search ends.
 */
using Shared.Extensions;
using Shared.Model;
using Shared.Model.SqlEntities;
using Shared.Server;
using SharedClasses;

namespace Shared.Pages.ForMe.KanjiData;

// The app's words (Tango) on the left; the dictionary (Jisho) entries for the selected word on the right.
public class TangoToJishoLinkerViewModel : ViewModel
{
    private TangoRowData selectedTango;

    public RangeObservableCollection<TangoRowData> TangoRows { get; } = new RangeObservableCollection<TangoRowData>();
    public RangeObservableCollection<JishoRowData> JishoRows { get; } = new RangeObservableCollection<JishoRowData>();

    public TangoToJishoLinkerViewModel(INavigation navigation) : base(navigation)
    {
        Task.Run(async () =>
        {
            var words = await DB.GetWords().ConfigureAwait(false);
            var rows = words.Select(o => new TangoRowData(o)).ToList();
            MainThread.BeginInvokeOnMainThread(() =>
            {
                TangoRows.AddRange(rows);
            });
        });
    }

    public TangoRowData SelectedTango
    {
        get => selectedTango;
        set
        {
            // Set returns true only when the value actually changed, so picking the same row again
            // does not reload its entries.
            if (Set(ref selectedTango, value))
            {
                LoadJishoRowsFireAndForget(value?.W);
            }
        }
    }

    private void LoadJishoRowsFireAndForget(W w)
    {
        JishoRows.Clear();
        if (w == null)
        {
            return;
        }

        Task.Run(async () =>
        {
            // w.K has its dots removed before matching, so "ab.c" becomes "abc"; a null K becomes
            // an empty string.
            string kana = w.K?.Replace(".", "") ?? "";
            // Entries from jishosWithFreq come first. An entry matches if any of its kanji
            // elements equals KJ or any of its reading elements equals the dotless K.
            var entries = Global.jishosWithFreq.Concat(Global.jishos)
                .Where(o => o.KanjiElements.Any(k => k.Kanji == w.KJ) || o.ReadingElements.Any(r => r.Reading == kana))
                .ToList();

            foreach (var key in new[] { w.KJ, kana }.Where(o => !string.IsNullOrEmpty(o)).Distinct())
            {
                var serverEntry = await ServerHelper.GetKanjiFixer_Jisho(key).ConfigureAwait(false);
                // A server entry is skipped when an entry with the same positive JishoId is
                // already listed. A server entry whose JishoId is zero or less is always added.
                if (serverEntry != null && !entries.Any(o => o.JishoId == serverEntry.JishoId && serverEntry.JishoId > 0))
                {
                    entries.Add(new JishoEntry(serverEntry));
                }
            }

            var rows = entries.Select(o => new JishoRowData(o)).ToList();
            MainThread.BeginInvokeOnMainThread(() =>
            {
                // Drops these results if another word was selected while the search was running.
                if (selectedTango?.W == w)
                {
                    JishoRows.AddRange(rows);
                }
            });
        });
    }
}

public class TangoRowData
{
    public TangoRowData(W w)
    {
        W = w;
        string kana = w.K?.Replace(".", "");
        // The dotless K is shown only when it differs from KJ. For example, KJ "abc", K "a.bc" and
        // ENG "x" give "abc  x".
        Title = kana == w.KJ ? $"{w.KJ}  {w.ENG}" : $"{w.KJ}  {kana}  {w.ENG}";
    }

    public W W { get; }
    public string Title { get; }
}

public class JishoRowData
{
    public JishoRowData(JishoEntry entry)
    {
        Entry = entry;
        Description = entry.Description();
    }

    public JishoEntry Entry { get; }
    public string Description { get; }
}
