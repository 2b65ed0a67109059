/*
 * Measures wall-clock time from construction and writes the start and the elapsed milliseconds to
 * the console.
 */
namespace Shared.Helpers;
public class Timer
{
    DateTime startTime;
    string title;
    public Timer(string title)
    {
        this.title = title;
        startTime = DateTime.Now;
        Console.WriteLine("Timer started - " + title);
    }
    public void Stop()
    {
        // Each Stop call reports the time since construction, not since the previous Stop.
        var diffInMilli = (DateTime.Now - startTime).TotalMilliseconds;
        Console.WriteLine($"Timer ended - {title} - {diffInMilli}");
    }
}
