/*
 * Awaits a task in an async void method so that callers need not await it, and swallows every
 * exception the task throws.
 */
namespace Shared.Extensions;
public static class AsyncExtensions
{
    public static async void Forget(
        this Task task,
        params System.Type[] acceptableExceptions)
    {
        task = task ?? throw new ArgumentNullException(nameof(task));
        try
        {
            await task.ConfigureAwait(false);
        }
        catch (Exception)
        {
        }
    }
}
