// Stand-in for Android's main-thread Looper and MAUI's Android dispatcher: one real "main" thread
// runs a queue of work; MainThread, DispatcherProvider and await continuations on that thread post to it.
using System.Collections.Concurrent;

namespace Android.App
{
    sealed class MainLooper : SynchronizationContext
    {
        /// <summary>The exceptions that would have ended the app on the phone (uncaught on the main thread).</summary>
        public static readonly ConcurrentQueue<Exception> Crashes = new();

        readonly BlockingCollection<Action> queue = new();
        readonly Thread thread;

        public MainLooper()
        {
            thread = new Thread(Loop) { Name = "main", IsBackground = true };
            thread.Start();
        }

        public bool IsCurrent => Thread.CurrentThread == thread;

        public void Post(Action action) => queue.Add(action);

        public override void Post(SendOrPostCallback d, object state) => queue.Add(() => d(state));

        public override void Send(SendOrPostCallback d, object state)
        {
            if (IsCurrent) d(state);
            else Run(() => d(state)).GetAwaiter().GetResult();
        }

        public override SynchronizationContext CreateCopy() => this;

        /// <summary>Runs the function on the main thread and completes with its result.</summary>
        public Task<T> Run<T>(Func<T> func)
        {
            var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            Post(() =>
            {
                try { done.SetResult(func()); }
                catch (Exception e) { done.SetException(e); }
            });
            return done.Task;
        }

        public Task Run(Action action) => Run(() => { action(); return true; });

        void Loop()
        {
            SetSynchronizationContext(this);
            foreach (var action in queue.GetConsumingEnumerable())
            {
                try { action(); }
                catch (Exception e)
                {
                    // On Android an uncaught exception on the main thread ends the process. Here
                    // the loop only logs and records the exception, then goes on to the next
                    // queued action, so later posts still run.
                    Console.Error.WriteLine("FATAL EXCEPTION: main\n" + e);
                    Crashes.Enqueue(e);
                }
            }
        }
    }

    sealed class MainDispatcher : IDispatcher
    {
        readonly MainLooper looper;

        public MainDispatcher(MainLooper looper) => this.looper = looper;

        public bool IsDispatchRequired => !looper.IsCurrent;

        public bool Dispatch(Action action)
        {
            looper.Post(action);
            return true;
        }

        public bool DispatchDelayed(TimeSpan delay, Action action)
        {
            Task.Delay(delay).ContinueWith(_ => looper.Post(action));
            return true;
        }

        public IDispatcherTimer CreateTimer() => new MainDispatcherTimer(this);
    }

    sealed class MainDispatcherTimer : IDispatcherTimer
    {
        readonly MainDispatcher dispatcher;
        Timer timer;

        public MainDispatcherTimer(MainDispatcher dispatcher) => this.dispatcher = dispatcher;

        public TimeSpan Interval { get; set; }
        public bool IsRepeating { get; set; } = true;
        public bool IsRunning => timer != null;
        public event EventHandler Tick;

        public void Start()
        {
            Stop();
            timer = new Timer(_ => dispatcher.Dispatch(OnTick), null, Interval, IsRepeating ? Interval : Timeout.InfiniteTimeSpan);
        }

        public void Stop()
        {
            timer?.Dispose();
            timer = null;
        }

        void OnTick()
        {
            if (timer == null) return;
            if (!IsRepeating) Stop();
            Tick?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>As on Android, only the main thread has a dispatcher; objects made elsewhere use the application's.</summary>
    sealed class MainDispatcherProvider : IDispatcherProvider
    {
        readonly MainLooper looper;
        readonly MainDispatcher dispatcher;

        public MainDispatcherProvider(MainLooper looper)
        {
            this.looper = looper;
            dispatcher = new MainDispatcher(looper);
        }

        public IDispatcher GetForCurrentThread() => looper.IsCurrent ? dispatcher : null;
    }
}
