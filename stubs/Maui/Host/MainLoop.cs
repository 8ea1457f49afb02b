// Stand-in for the phone's UI thread: one thread whose queue runs posted work, timers and async continuations.
using System.Collections.Concurrent;

namespace MauiStubs;

public sealed class MainLoop : SynchronizationContext
{
    readonly BlockingCollection<(SendOrPostCallback Callback, object State)> queue = new();

    public static new MainLoop Current { get; private set; }

    public Thread Thread { get; } = Thread.CurrentThread;

    /// <summary>Makes the calling thread the app's main thread.</summary>
    public static MainLoop Install()
    {
        Current = new MainLoop();
        SetSynchronizationContext(Current);
        return Current;
    }

    /// <summary>
    /// Posted work runs only within RunFor or RunUntil, while a phone's UI thread runs it unasked.
    /// </summary>
    public override void Post(SendOrPostCallback d, object state) => queue.Add((d, state));

    public override SynchronizationContext CreateCopy() => this;

    /// <summary>Runs the queued work for the given time.</summary>
    public void RunFor(TimeSpan time) => RunUntil(() => false, time);

    /// <summary>Runs the queued work until the condition holds or the time is up; tells whether it holds.</summary>
    public bool RunUntil(Func<bool> condition, TimeSpan timeout)
    {
        var end = DateTime.UtcNow + timeout;
        while (!condition())
        {
            var left = end - DateTime.UtcNow;
            if (left <= TimeSpan.Zero)
                return false;
            if (queue.TryTake(out var item, left))
                item.Callback(item.State);
        }
        return true;
    }
}
