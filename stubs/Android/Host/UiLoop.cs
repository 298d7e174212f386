// Stand-in for Android's main Looper: the UI thread, its message queue, and the
// SynchronizationContext that Xamarin.Android installs on it.
using System;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;

namespace AndroidHost;

/// <summary>
/// Runs posted work one item at a time on the thread "main", each item as a task on
/// <see cref="UiScheduler"/>: a Task.Factory.StartNew from UI work goes to the pool and is
/// counted until it ends, as are running async void handlers. Idle: nothing queued, running or
/// counted.
/// </summary>
internal sealed class UiLoop : SynchronizationContext
{
    private readonly object _gate = new object();
    private readonly Queue<Action> _queue = new Queue<Action>();
    private readonly Thread _thread;
    private readonly UiScheduler _scheduler;
    private readonly Action<Exception> _crashed;
    private bool _running;
    private int _operations;
    private int _tasks;

    public UiLoop(Action<Exception> crashed)
    {
        _crashed = crashed;
        _scheduler = new UiScheduler(this);
        _thread = new Thread(Loop) { IsBackground = true, Name = "main" };
        _thread.Start();
    }

    public bool IsCurrent => Thread.CurrentThread == _thread;

    /// <summary>While the app's process is dead (after a crash) its posts are dropped.</summary>
    public bool Dead { get; set; }

    public void Enqueue(Action action, bool force = false)
    {
        lock (_gate)
        {
            if (!Dead || force)
            {
                _queue.Enqueue(action);
                Monitor.PulseAll(_gate);
            }
        }
    }

    /// <summary>Runs <paramref name="func"/> on the UI thread; throws if it stays blocked a minute.</summary>
    public T Invoke<T>(Func<T> func)
    {
        if (IsCurrent)
        {
            return func();
        }
        var result = default(T);
        ExceptionDispatchInfo error = null;
        var done = new ManualResetEventSlim();
        Enqueue(() =>
        {
            try
            {
                result = func();
            }
            catch (Exception e)
            {
                error = ExceptionDispatchInfo.Capture(e);
            }
            done.Set();
        }, true);
        if (!done.Wait(TimeSpan.FromMinutes(1)))
        {
            throw new TimeoutException("The UI thread has been blocked for a minute");
        }
        error?.Throw();
        return result;
    }

    /// <summary>Forgets queued work and counted handlers, as when the process is killed.</summary>
    public void Reset()
    {
        lock (_gate)
        {
            _queue.Clear();
            _operations = 0;
        }
    }

    public bool WaitForIdle(TimeSpan timeout)
    {
        var deadline = DateTime.UtcNow + timeout;
        lock (_gate)
        {
            while (_queue.Count > 0 || _running || _tasks > 0 || (_operations > 0 && !Dead))
            {
                var left = deadline - DateTime.UtcNow;
                if (left <= TimeSpan.Zero)
                {
                    return false;
                }
                Monitor.Wait(_gate, left);
            }
            return true;
        }
    }

    public override void Post(SendOrPostCallback d, object state) => Enqueue(() => d(state));

    public override void OperationStarted() => Count(ref _operations, 1);

    public override void OperationCompleted() => Count(ref _operations, -1);

    public override SynchronizationContext CreateCopy() => this;

    private void Count(ref int counter, int delta)
    {
        lock (_gate)
        {
            counter = Math.Max(0, counter + delta);
            Monitor.PulseAll(_gate);
        }
    }

    private void Loop()
    {
        SetSynchronizationContext(this);
        while (true)
        {
            Action item;
            lock (_gate)
            {
                while (_queue.Count == 0)
                {
                    Monitor.Wait(_gate);
                }
                item = _queue.Dequeue();
                _running = true;
            }
            var task = new Task(item);
            task.RunSynchronously(_scheduler);
            if (task.IsFaulted)
            {
                _crashed(task.Exception.InnerException);
            }
            lock (_gate)
            {
                _running = false;
                Monitor.PulseAll(_gate);
            }
        }
    }

    /// <summary>Inlines UI work; a task queued to it runs on the pool, counted until it ends.</summary>
    private sealed class UiScheduler(UiLoop loop) : TaskScheduler
    {
        protected override void QueueTask(Task task)
        {
            loop.Count(ref loop._tasks, 1);
            ThreadPool.UnsafeQueueUserWorkItem(_ =>
            {
                try
                {
                    TryExecuteTask(task);
                }
                finally
                {
                    loop.Count(ref loop._tasks, -1);
                }
            }, null);
        }

        protected override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued) =>
            loop.IsCurrent && TryExecuteTask(task);

        protected override IEnumerable<Task> GetScheduledTasks() => Array.Empty<Task>();
    }
}
