/*
 * Runs an async delegate over a list one item at a time. It also provides an observable collection
 * that adds many items with a single Reset notification instead of one notification per item.
 */
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace Shared.Extensions;
public static class ForeachExtensions
{
    public static async Task ForEachAsync<T>(this List<T> list, Func<T, Task> func)
    {
        foreach(var value in list)
            await func(value).ConfigureAwait(false);
    }
}

public class RangeObservableCollection<T> : ObservableCollection<T>
{
    private bool _suppressNotification = false;

    protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
    {
        if (!_suppressNotification)
            base.OnCollectionChanged(e);
    }

    public void AddRange(IEnumerable<T> list)
    {
        if (list == null)
            throw new ArgumentNullException("list");

        // Notifications are muted while adding, so bindings see only the one Reset raised at the
        // end.
        _suppressNotification = true;

        foreach (T item in list)
        {
            Add(item);
        }
        _suppressNotification = false;
        OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
    }
}
