// Stand-in for the Android device and MAUI's platform layer: the app's one UI thread.
// A message loop with its own SynchronizationContext (so awaits resume on it), the IDispatcher
// and dispatcher timers that MAUI hands out for it, and the animation ticker that runs on it.
using Microsoft.Maui.Animations;
using Microsoft.Maui.Dispatching;

namespace RentaRia.Host;

/// <summary>The UI thread: runs posted work one item at a time, in order.</summary>
public sealed class UiThread : SynchronizationContext, IDisposable
{
    readonly Queue<Action> queue = new();
    readonly object gate = new();
    readonly Thread thread;
    bool stopping, running;
    long lastActivity = Environment.TickCount64;

    /// <summary>Called on the UI thread with an exception that escaped a work item (a crash on a device).</summary>
    public Action<Exception>? Crashed { get; set; }

    /// <summary>Called on the UI thread after each work item.</summary>
    public Action? AfterItem { get; set; }

    public UiThread()
    {
        thread = new Thread(Loop) { IsBackground = true, Name = "UI thread" };
        thread.Start();
    }

    public bool IsCurrent => Thread.CurrentThread == thread;

    public void Post(Action action)
    {
        lock (gate)
        {
            queue.Enqueue(action);
            lastActivity = Environment.TickCount64;
            Monitor.PulseAll(gate);
        }
    }

    public override void Post(SendOrPostCallback d, object? state) => Post(() => d(state));

    public override void Send(SendOrPostCallback d, object? state) => Invoke(() => d(state));

    public override SynchronizationContext CreateCopy() => this;

    /// <summary>Runs f on the UI thread and waits for it; its exception is rethrown to the caller.</summary>
    public T Invoke<T>(Func<T> f)
    {
        if (IsCurrent)
            return f();
        var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
        Post(() =>
        {
            try { done.SetResult(f()); }
            catch (Exception e) { done.SetException(e); }
        });
        return done.Task.GetAwaiter().GetResult();
    }

    public void Invoke(Action action) => Invoke<object?>(() => { action(); return null; });

    /// <summary>True when nothing is queued or running and nothing was posted for ms milliseconds.</summary>
    public bool IsQuietFor(int ms)
    {
        lock (gate)
            return queue.Count == 0 && !running && Environment.TickCount64 - lastActivity >= ms;
    }

    void Loop()
    {
        while (true)
        {
            Action item;
            lock (gate)
            {
                while (queue.Count == 0 && !stopping)
                    Monitor.Wait(gate);
                if (stopping)
                    return;
                item = queue.Dequeue();
                running = true;
            }
            SetSynchronizationContext(this);
            try
            {
                item();
                AfterItem?.Invoke();
            }
            catch (Exception e)
            {
                Crashed?.Invoke(e);
            }
            finally
            {
                lock (gate)
                {
                    running = false;
                    lastActivity = Environment.TickCount64;
                }
            }
        }
    }

    public void Dispose()
    {
        lock (gate)
        {
            stopping = true;
            Monitor.PulseAll(gate);
        }
        if (!IsCurrent)
            thread.Join(TimeSpan.FromSeconds(5));
    }
}

/// <summary>MAUI's IDispatcher for the UI thread.</summary>
sealed class UiDispatcher(UiThread ui) : IDispatcher
{
    public bool IsDispatchRequired => !ui.IsCurrent;

    public bool Dispatch(Action action)
    {
        ui.Post(action);
        return true;
    }

    public bool DispatchDelayed(TimeSpan delay, Action action)
    {
        var timer = new UiTimer(ui) { Interval = delay, IsRepeating = false };
        timer.Tick += (s, e) => action();
        timer.Start();
        return true;
    }

    public IDispatcherTimer CreateTimer() => new UiTimer(ui);
}

/// <summary>Hands out the UI thread's dispatcher on the UI thread, and none elsewhere, as on Android.</summary>
sealed class UiDispatcherProvider(UiThread ui, IDispatcher dispatcher) : IDispatcherProvider
{
    public IDispatcher? GetForCurrentThread() => ui.IsCurrent ? dispatcher : null;
}

/// <summary>A timer whose ticks run on the UI thread; the next tick is armed after the last one ran.</summary>
sealed class UiTimer(UiThread ui) : IDispatcherTimer
{
    // Running timers are kept here so that the garbage collector leaves them alone.
    static readonly HashSet<UiTimer> running = new();
    Timer? timer;
    int generation;

    public TimeSpan Interval { get; set; }
    public bool IsRepeating { get; set; } = true;
    public bool IsRunning { get; private set; }
    public event EventHandler? Tick;

    public void Start()
    {
        if (IsRunning)
            return;
        IsRunning = true;
        lock (running) running.Add(this);
        Arm();
    }

    public void Stop()
    {
        IsRunning = false;
        generation++;
        timer?.Dispose();
        timer = null;
        lock (running) running.Remove(this);
    }

    void Arm()
    {
        int armed = generation;
        var due = Interval < TimeSpan.Zero ? TimeSpan.Zero : Interval;
        timer?.Dispose();
        timer = new Timer(_ => ui.Post(() => Fire(armed)), null, due, Timeout.InfiniteTimeSpan);
    }

    void Fire(int armed)
    {
        if (!IsRunning || armed != generation)
            return;
        if (!IsRepeating)
            Stop();
        Tick?.Invoke(this, EventArgs.Empty);
        if (IsRunning && armed == generation)
            Arm();
    }
}

/// <summary>The animation ticker: fires on the UI thread, 60 times a second, while animations run.</summary>
sealed class UiTicker : ITicker
{
    readonly UiTimer timer;

    public UiTicker(UiThread ui)
    {
        timer = new UiTimer(ui);
        timer.Tick += (s, e) => Fire?.Invoke();
    }

    public bool IsRunning => timer.IsRunning;
    public bool SystemEnabled => true;
    public int MaxFps { get; set; } = 60;
    public Action? Fire { get; set; }

    public void Start()
    {
        timer.Interval = TimeSpan.FromMilliseconds(1000.0 / MaxFps);
        timer.Start();
    }

    public void Stop() => timer.Stop();
}
