// Stand-in for the MAUI main (UI) thread and its dispatcher (not served here): one dedicated thread with its own SynchronizationContext.
using System.Collections.Concurrent;
using System.Diagnostics;

namespace Microsoft.Maui.Dispatching
{
    /// <summary>
    /// Runs posted callbacks one at a time, in order, on a single background thread that sets its
    /// own SynchronizationContext, so awaits begun there resume on that thread. Invoke blocks the
    /// caller until the callback finishes and rethrows its exception, while an exception from a
    /// plain Post is only written to standard error. WaitIdle polls the count of queued and running
    /// callbacks, together with the time of the last activity, until the thread has been quiet long
    /// enough.
    /// </summary>
    public static class UiLoop
    {
        static readonly BlockingCollection<(SendOrPostCallback Callback, object State)> Queue = new BlockingCollection<(SendOrPostCallback, object)>();
        static readonly Stopwatch Clock = Stopwatch.StartNew();
        static readonly Thread UiThread;
        static readonly UiContext Context = new UiContext();
        static int busy;
        static long lastActivity;

        sealed class UiContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => Enqueue(d, state);

            public override void Send(SendOrPostCallback d, object state)
            {
                if (IsUiThread)
                {
                    d(state);
                }
                else
                {
                    Invoke(() => d(state));
                }
            }

            public override SynchronizationContext CreateCopy() => this;
        }

        static UiLoop()
        {
            UiThread = new Thread(Run) { IsBackground = true, Name = "UI" };
            UiThread.Start();
        }

        public static bool IsUiThread => Thread.CurrentThread == UiThread;

        static void Enqueue(SendOrPostCallback callback, object state)
        {
            Interlocked.Increment(ref busy);
            Interlocked.Exchange(ref lastActivity, Clock.ElapsedMilliseconds);
            Queue.Add((callback, state));
        }

        static void Run()
        {
            SynchronizationContext.SetSynchronizationContext(Context);
            foreach (var (callback, state) in Queue.GetConsumingEnumerable())
            {
                try
                {
                    callback(state);
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine($"[ui] unhandled exception: {e}");
                }
                finally
                {
                    Interlocked.Exchange(ref lastActivity, Clock.ElapsedMilliseconds);
                    Interlocked.Decrement(ref busy);
                }
            }
        }

        public static void Post(Action action) => Enqueue(_ => action(), null);

        public static void Invoke(Action action)
        {
            if (IsUiThread)
            {
                action();
                return;
            }
            Exception error = null;
            using var done = new ManualResetEventSlim();
            Post(() =>
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    error = e;
                }
                finally
                {
                    done.Set();
                }
            });
            done.Wait();
            if (error != null)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(error).Throw();
            }
        }

        public static Task InvokeAsync(Func<Task> func)
        {
            var done = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
            Post(async () =>
            {
                try
                {
                    await func();
                    done.SetResult();
                }
                catch (Exception e)
                {
                    done.SetException(e);
                }
            });
            return done.Task;
        }

        public static void WaitIdle(int quietMs = 150, int maxMs = 20000)
        {
            if (IsUiThread)
            {
                return;
            }
            var deadline = Clock.ElapsedMilliseconds + maxMs;
            while (Clock.ElapsedMilliseconds < deadline)
            {
                if (Volatile.Read(ref busy) == 0 && Clock.ElapsedMilliseconds - Interlocked.Read(ref lastActivity) >= quietMs)
                {
                    return;
                }
                Thread.Sleep(10);
            }
        }
    }
}
