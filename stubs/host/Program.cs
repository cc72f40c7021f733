// Stand-in for the phone's launcher: does Android's part in starting and stopping the app and no more.
using System;
using System.Runtime.InteropServices;
using System.Threading;
using Android.App;
using Android.Content;
using VisionExchangeApp.Views.XF.Droid;

namespace Host
{
    public static class Program
    {
        private static CancellationTokenSource _loopStop;
        private static Thread _loopThread;
        private static readonly Instrumentation _instrumentation = new Instrumentation();

        /// <summary>The started activity, for tests that drive the app in-process.</summary>
        public static MainActivity Activity { get; private set; }

        public static int Main(string[] args)
        {
            var stopped = new ManualResetEventSlim();
            Action<PosixSignalContext> onSignal = context =>
            {
                context.Cancel = true;
                stopped.Set();
            };
            using (PosixSignalRegistration.Create(PosixSignal.SIGINT, onSignal))
            using (PosixSignalRegistration.Create(PosixSignal.SIGTERM, onSignal))
            {
                Start(args);
                stopped.Wait();
                Stop();
            }
            return 0;
        }

        /// <summary>
        /// Starts the main loop on its own thread, creates, starts and resumes MainActivity on it,
        /// then hands it the veapp:// URI of args[0], if any.
        /// </summary>
        public static MainActivity Start(string[] args)
        {
            _loopStop = new CancellationTokenSource();
            _loopThread = new Thread(() => Application.MainLoop.Run(_loopStop.Token)) { Name = "main" };
            _loopThread.Start();
            RunOnLoop(() =>
            {
                Activity = new MainActivity();
                _instrumentation.CallActivityOnCreate(Activity, null);
                _instrumentation.CallActivityOnStart(Activity);
                _instrumentation.CallActivityOnResume(Activity);
            });
            if (args.Length > 0)
            {
                RunOnLoop(() => _instrumentation.CallActivityOnNewIntent(Activity, new Intent(Intent.ActionView, Android.Net.Uri.Parse(args[0]))));
            }
            return Activity;
        }

        /// <summary>
        /// Pauses, stops and destroys the activity on the main loop, then ends the loop.
        /// </summary>
        public static void Stop()
        {
            RunOnLoop(() =>
            {
                _instrumentation.CallActivityOnPause(Activity);
                _instrumentation.CallActivityOnStop(Activity);
                _instrumentation.CallActivityOnDestroy(Activity);
            });
            _loopStop.Cancel();
            _loopThread.Join();
        }

        private static void RunOnLoop(Action action)
        {
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                Application.MainLoop.Post(() =>
                {
                    try { action(); }
                    catch (Exception e) { error = e; }
                    finally { done.Set(); }
                });
                done.Wait();
            }
            if (error != null)
            {
                throw new AggregateException(error);
            }
        }
    }
}
