// Stand-in for Android's main (UI) thread: one loop that runs posted actions in order on the thread that calls Run.
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;

namespace Android.App
{
    /// <summary>
    /// The single "main thread". The host calls <see cref="Run"/> on the thread it gives to the app;
    /// everything else posts work to it. Awaits made on the loop continue on the loop.
    /// </summary>
    public sealed class MainLoop
    {
        private readonly BlockingCollection<Action> _queue = new BlockingCollection<Action>();
        private Thread _thread;

        public bool IsMainThread => Thread.CurrentThread == _thread;

        public void Post(Action action) => _queue.Add(action);

        public void PostDelayed(Action action, TimeSpan delay)
        {
            Timer timer = null;
            timer = new Timer(_ => { timer.Dispose(); Post(action); }, null, Timeout.Infinite, Timeout.Infinite);
            timer.Change(delay, Timeout.InfiniteTimeSpan);
        }

        /// <summary>Runs the action on the loop; the task ends when it has run.</summary>
        public Task InvokeAsync(Action action) => InvokeAsync(() => { action(); return true; });

        public Task<T> InvokeAsync<T>(Func<T> func)
        {
            var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            Post(() =>
            {
                try { done.SetResult(func()); }
                catch (Exception ex) { done.SetException(ex); }
            });
            return done.Task;
        }

        /// <summary>Runs posted actions on the calling thread until the token is cancelled.</summary>
        public void Run(CancellationToken token)
        {
            _thread = Thread.CurrentThread;
            var previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(new LoopContext(this));
            try
            {
                while (_queue.TryTake(out var action, Timeout.Infinite, token))
                {
                    try
                    {
                        action();
                    }
                    catch (Exception ex)
                    {
                        Console.Error.WriteLine("[main] unhandled exception: " + ex);
                        Runtime.AndroidEnvironment.Raise(ex);
                    }
                }
            }
            catch (OperationCanceledException)
            {
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previous);
                _thread = null;
            }
        }

        private sealed class LoopContext : SynchronizationContext
        {
            private readonly MainLoop _loop;
            public LoopContext(MainLoop loop) { _loop = loop; }
            public override void Post(SendOrPostCallback d, object state) => _loop.Post(() => d(state));
            public override void Send(SendOrPostCallback d, object state)
            {
                if (_loop.IsMainThread) d(state); else _loop.InvokeAsync(() => d(state)).Wait();
            }
            public override SynchronizationContext CreateCopy() => this;
        }
    }
}
