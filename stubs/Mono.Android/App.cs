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
        FirstUser = 1,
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
        public IntentFilterAttribute(string[] actions) { Actions = actions; }
        public string[] Actions { get; }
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
        public bool RequestFeature(Views.WindowFeatures featureId) => true;
    }

    /// <summary>
    /// An activity. The host drives its lifecycle through the Perform* methods, on the main loop, as
    /// Android would.
    /// </summary>
    public class Activity : Context
    {
        /// <summary>Test switch: StartActivityForResult is answered with Canceled instead of Ok.</summary>
        public static bool CancelActivityResults { get; set; }

        /// <summary>Test switch: RequestPermissions is answered with Denied instead of Granted.</summary>
        public static bool RefusePermissions { get; set; }

        public Window Window { get; } = new Window();

        public Intent Intent { get; set; } = new Intent(Content.Intent.ActionView);

        public bool IsFinishing { get; private set; }

        public void PerformCreate(Bundle savedInstanceState)
        {
            Application.ForegroundActivity = this;
            OnCreate(savedInstanceState);
        }

        public void PerformStart()
        {
            Application.ForegroundActivity = this;
            OnStart();
        }

        public void PerformResume()
        {
            Application.ForegroundActivity = this;
            OnResume();
        }

        public void PerformPause() => OnPause();

        public void PerformStop() => OnStop();

        public void PerformDestroy()
        {
            OnDestroy();
            if (Application.ForegroundActivity == this) Application.ForegroundActivity = null;
        }

        public void PerformNewIntent(Intent intent) => OnNewIntent(intent);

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
            IsFinishing = true;
            Application.MainLoop.Post(() => { OnPause(); OnStop(); PerformDestroy(); });
        }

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
            Application.MainLoop.Post(() => OnActivityResult(requestCode, result, result == Result.Ok ? intent : null));
        }

        /// <summary>The user answers at once: OnRequestPermissionsResult is posted, all granted (or denied, see the switch).</summary>
        public void RequestPermissions(string[] permissions, int requestCode)
        {
            Console.WriteLine("[activity] request permissions " + string.Join(",", permissions));
            var results = Array.ConvertAll(permissions, _ => RefusePermissions ? Permission.Denied : Permission.Granted);
            Application.MainLoop.Post(() => OnRequestPermissionsResult(requestCode, permissions, results));
        }
    }

    public class NotificationManager : Java.Lang.Object
    {
    }
}
