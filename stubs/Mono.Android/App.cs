// Stand-in for Android.App: the Application context, Activity with its lifecycle and results, and the manifest attributes.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Content.PM;
using Android.OS;

namespace Android.App
{
    public enum Result
    {
        Canceled = 0,
        Ok = -1,
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public bool MainLauncher { get; set; }
        public string Theme { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
        public LaunchMode LaunchMode { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        /// <summary>
        /// The actions are dropped here; in Xamarin.Android they are recorded for the generated
        /// manifest.
        /// </summary>
        public IntentFilterAttribute(string[] actions) { }
        public string[] Categories { get; set; }
        public string DataScheme { get; set; }
        public string DataHost { get; set; }
    }

    public class Application : Context
    {
        /// <summary>The application context.</summary>
        public static Context Context { get; } = new Application();

        /// <summary>The app's main thread; the host runs it.</summary>
        public static MainLoop MainLoop { get; } = new MainLoop();

        /// <summary>The activity last created, started or resumed (null once it is destroyed).</summary>
        public static Activity ForegroundActivity { get; internal set; }

        public override Context ApplicationContext => this;
    }

    public class Window : Java.Lang.Object
    {
        /// <summary>
        /// Always true here, with none of Android's checks, which throw once content has been added
        /// to the window.
        /// </summary>
        public bool RequestFeature(Views.WindowFeatures featureId) => true;
    }

    /// <summary>
    /// An activity. The host drives its lifecycle through <see cref="Instrumentation"/>, on the main
    /// loop, as Android would.
    /// </summary>
    public class Activity : Context
    {
        /// <summary>Test switch: StartActivityForResult is answered with Canceled instead of Ok.</summary>
        public static bool CancelActivityResults { get; set; }

        /// <summary>Test switch: RequestPermissions is answered with Denied instead of Granted.</summary>
        public static bool RefusePermissions { get; set; }

        public Window Window { get; } = new Window();

        internal void PerformCreate(Bundle savedInstanceState)
        {
            Application.ForegroundActivity = this;
            OnCreate(savedInstanceState);
        }

        internal void PerformStart()
        {
            Application.ForegroundActivity = this;
            OnStart();
        }

        internal void PerformResume()
        {
            Application.ForegroundActivity = this;
            OnResume();
        }

        internal void PerformPause() => OnPause();

        internal void PerformStop() => OnStop();

        internal void PerformDestroy()
        {
            OnDestroy();
            if (Application.ForegroundActivity == this) Application.ForegroundActivity = null;
        }

        internal void PerformNewIntent(Intent intent) => OnNewIntent(intent);

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnStop() { }
        protected virtual void OnDestroy() { }
        protected virtual void OnNewIntent(Intent intent) { }
        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [Runtime.GeneratedEnum] Permission[] grantResults) { }

        /// <summary>With nothing to go back to, the activity finishes.</summary>
        public virtual void OnBackPressed() => Finish();

        public void Finish()
        {
            Console.WriteLine("[activity] finish " + GetType().Name);
            Application.MainLoop.Post(() => { OnPause(); OnStop(); PerformDestroy(); });
        }

        /// <summary>
        /// Ignores nonRoot and always reports success, while Android moves the task only if the
        /// activity is its root or nonRoot is true.
        /// </summary>
        public bool MoveTaskToBack(bool nonRoot)
        {
            Console.WriteLine("[activity] move task to back " + GetType().Name);
            Application.MainLoop.Post(() => { OnPause(); OnStop(); });
            return true;
        }

        /// <summary>The user answers at once: OnActivityResult is posted with Ok (or Canceled, see the switch).</summary>
        public void StartActivityForResult(Intent intent, int requestCode)
        {
            Console.WriteLine("[activity] start for result " + requestCode + " " + intent);
            var result = CancelActivityResults ? Result.Canceled : Result.Ok;
            // The result carries the request intent itself as data, whereas on Android the data is
            // whatever the started activity sets.
            Application.MainLoop.Post(() => OnActivityResult(requestCode, result, result == Result.Ok ? intent : null));
        }

        /// <summary>The user answers at once: OnRequestPermissionsResult is posted, all granted (or denied, see the switch).</summary>
        public void RequestPermissions(string[] permissions, int requestCode)
        {
            Console.WriteLine("[activity] request permissions " + string.Join(",", permissions));
            var results = Array.ConvertAll(permissions, _ => RefusePermissions ? Permission.Denied : Permission.Granted);
            if (!RefusePermissions) Array.ForEach(permissions, Grant);
            Application.MainLoop.Post(() => OnRequestPermissionsResult(requestCode, permissions, results));
        }
    }

    /// <summary>Calls an activity's lifecycle methods, as Android's test harness does.</summary>
    public class Instrumentation : Java.Lang.Object
    {
        public void CallActivityOnCreate(Activity activity, Bundle icicle) => activity.PerformCreate(icicle);
        public void CallActivityOnStart(Activity activity) => activity.PerformStart();
        public void CallActivityOnResume(Activity activity) => activity.PerformResume();
        public void CallActivityOnNewIntent(Activity activity, Intent intent) => activity.PerformNewIntent(intent);
        public void CallActivityOnPause(Activity activity) => activity.PerformPause();
        public void CallActivityOnStop(Activity activity) => activity.PerformStop();
        public void CallActivityOnDestroy(Activity activity) => activity.PerformDestroy();
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
    }

    public enum StartCommandResult
    {
        NotSticky = 2,
        Sticky = 1,
    }

    [Flags]
    public enum StartCommandFlags
    {
    }

    /// <summary>A service: StartService creates it (once) and calls OnStartCommand on the main loop; StopService destroys it.</summary>
    public abstract class Service : Context
    {
        private static readonly Dictionary<Type, Service> _running = new Dictionary<Type, Service>();
        private static int _startId;

        public abstract IBinder OnBind(Intent intent);

        public virtual StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId) => StartCommandResult.Sticky;

        /// <summary>
        /// Only prints here; Android also shows the notification and marks the service as running
        /// in the foreground.
        /// </summary>
        public void StartForeground(int id, Notification notification) =>
            Console.WriteLine("[service] foreground " + GetType().Name + " " + id + " " + notification);

        internal static void Start(Intent intent)
        {
            if (intent.Component == null || !typeof(Service).IsAssignableFrom(intent.Component)) return;
            Application.MainLoop.Post(() =>
            {
                if (!_running.TryGetValue(intent.Component, out var service))
                {
                    service = (Service)Activator.CreateInstance(intent.Component);
                    _running[intent.Component] = service;
                }
                service.OnStartCommand(intent, 0, ++_startId);
            });
        }

        /// <summary>
        /// Stopping only drops the instance from the table; Android would call the service's
        /// onDestroy, which this stub class does not declare.
        /// </summary>
        internal static void Stop(Intent intent) => Application.MainLoop.Post(() =>
        {
            if (intent.Component != null) _running.Remove(intent.Component);
        });
    }

    public enum NotificationImportance
    {
        Default = 3,
    }

    public class NotificationChannel : Java.Lang.Object
    {
        public NotificationChannel(string id, string name, NotificationImportance importance) { }
    }

    public class Notification : Java.Lang.Object
    {
        internal string Title, SubText, Text;

        public override string ToString() => "Notification { title=" + Title + " sub=" + SubText + " text=" + Text + " }";

        public class Builder : Java.Lang.Object
        {
            private readonly Notification _notification = new Notification();
            /// <summary>
            /// Context and channel id are ignored, and Build hands back the same Notification
            /// object on every call, unlike Android, which builds a new one each time.
            /// </summary>
            public Builder(Context context, string channelId) { }
            public Builder SetSmallIcon(int icon) => this;
            public Builder SetContentTitle(string title) { _notification.Title = title; return this; }
            public Builder SetSubText(string text) { _notification.SubText = text; return this; }
            public Builder SetContentText(string text) { _notification.Text = text; return this; }
            public Notification Build() => _notification;
        }
    }

    /// <summary>Prints what it is told to show.</summary>
    public class NotificationManager : Java.Lang.Object
    {
        public void CreateNotificationChannel(NotificationChannel channel)
        {
        }

        public void Notify(int id, Notification notification)
        {
            Console.WriteLine("[notification] " + id + " " + notification);
        }

        public void Cancel(int id)
        {
            Console.WriteLine("[notification] cancel " + id);
        }
    }
}
