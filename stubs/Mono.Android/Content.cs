// Stand-in for Android.Content: Context with system services, files folders and broadcasts, Intent, IntentFilter, resources.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.App;

namespace Android.Content
{
    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    public class Context : Java.Lang.Object
    {
        public const string PowerService = "power";
        public const string WifiService = "wifi";
        public const string MediaProjectionService = "media_projection";
        public const string NotificationService = "notification";
        public const string WindowService = "window";

        private static readonly Dictionary<string, Java.Lang.Object> _services = new Dictionary<string, Java.Lang.Object>();
        private static readonly List<(Context Context, BroadcastReceiver Receiver, IntentFilter Filter)> _receivers = new List<(Context, BroadcastReceiver, IntentFilter)>();
        private static readonly Res.Resources _resources = new Res.Resources();

        /// <summary>Folder that holds the app's data: env ANDROID_STUB_ROOT, else ./android-data.</summary>
        public static string RootPath { get; } = Path.GetFullPath(System.Environment.GetEnvironmentVariable("ANDROID_STUB_ROOT") ?? "android-data");

        public virtual Context ApplicationContext => Application.Context;

        public string PackageName => "com.example.visionexchangeapp";

        public Res.Resources Resources => _resources;

        public Java.IO.File FilesDir => Folder("files");

        public Java.IO.File GetExternalFilesDir(string type) => Folder(Path.Combine("external", "files", type ?? ""));

        internal static Java.IO.File Folder(string relative)
        {
            var path = Path.Combine(RootPath, relative).TrimEnd(Path.DirectorySeparatorChar);
            Directory.CreateDirectory(path);
            return new Java.IO.File(path);
        }

        /// <summary>
        /// The theme id is ignored and nothing changes, unlike Android, which applies the theme to
        /// the context.
        /// </summary>
        public virtual void SetTheme(int resId)
        {
        }

        public Java.Lang.Object GetSystemService(string name)
        {
            lock (_services)
            {
                if (!_services.TryGetValue(name, out var service))
                {
                    service = name switch
                    {
                        PowerService => new OS.PowerManager(),
                        WifiService => new Net.Wifi.WifiManager(),
                        MediaProjectionService => new Media.Projection.MediaProjectionManager(),
                        NotificationService => new NotificationManager(),
                        WindowService => new Views.WindowManager(),
                        _ => null,
                    };
                    _services[name] = service;
                }
                return service;
            }
        }

        /// <summary>
        /// This only writes the intent to the console; Android would launch the activity.
        /// </summary>
        public virtual void StartActivity(Intent intent) => Console.WriteLine("[activity] start " + intent);

        public void StartService(Intent intent)
        {
            Console.WriteLine("[service] start " + intent);
            Service.Start(intent);
        }

        /// <summary>
        /// This always returns true, whereas Android returns false when no matching service was
        /// running.
        /// </summary>
        public bool StopService(Intent intent)
        {
            Console.WriteLine("[service] stop " + intent);
            Service.Stop(intent);
            return true;
        }

        /// <summary>Grants are kept in the app's data (a file each), so they outlive a restart but not a fresh install.</summary>
        internal static void Grant(string permission) => File.Create(Path.Combine(Folder("permissions").Path, permission)).Dispose();

        /// <summary>Granted once RequestPermissions has been granted for it.</summary>
        public PM.Permission CheckSelfPermission(string permission) =>
            File.Exists(Path.Combine(RootPath, "permissions", permission)) ? PM.Permission.Granted : PM.Permission.Denied;

        public PM.ApplicationInfo ApplicationInfo { get; } = new PM.ApplicationInfo();

        public PM.PackageManager PackageManager { get; } = new PM.PackageManager();

        /// <summary>
        /// This always returns null, whereas Android returns the current sticky broadcast that
        /// matches the filter, if there is one.
        /// </summary>
        public Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            lock (_receivers) _receivers.Add((this, receiver, filter));
            return null;
        }

        public void UnregisterReceiver(BroadcastReceiver receiver)
        {
            lock (_receivers)
            {
                if (_receivers.RemoveAll(r => r.Receiver == receiver) == 0)
                    throw new Java.Lang.IllegalArgumentException("Receiver not registered: " + receiver);
            }
        }

        /// <summary>Delivers the intent on the main loop to every receiver whose filter has its action.</summary>
        public void SendBroadcast(Intent intent)
        {
            List<(Context Context, BroadcastReceiver Receiver, IntentFilter Filter)> matches;
            lock (_receivers) matches = _receivers.Where(r => r.Filter.HasAction(intent.Action)).ToList();
            foreach (var r in matches)
                Application.MainLoop.Post(() => r.Receiver.OnReceive(r.Context, intent));
        }
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionPick = "android.intent.action.PICK";
        public const string ActionShutdown = "android.intent.action.ACTION_SHUTDOWN";
        public const string ActionConfigurationChanged = "android.intent.action.CONFIGURATION_CHANGED";
        public const string CategoryDefault = "android.intent.category.DEFAULT";
        public const string CategoryBrowsable = "android.intent.category.BROWSABLE";

        public Intent() { }
        public Intent(string action) { Action = action; }
        public Intent(string action, Net.Uri uri) { Action = action; Data = uri; }
        public Intent(Context packageContext, Type type) { Component = type; }

        public string Action { get; set; }
        public Net.Uri Data { get; set; }
        public string DataString => Data?.ToString();
        public Type Component { get; }

        public Intent SetAction(string action)
        {
            Action = action;
            return this;
        }

        public string Type { get; private set; }

        /// <summary>
        /// Setting the type leaves Data in place here, whereas Android's setType clears any data
        /// set before, and its setData clears the type.
        /// </summary>
        public Intent SetType(string type)
        {
            Type = type;
            return this;
        }

        public Intent SetData(Net.Uri data)
        {
            Data = data;
            return this;
        }

        public override string ToString() =>
            "Intent {" + (Action != null ? " act=" + Action : "") + (Data != null ? " dat=" + Data : "") + (Type != null ? " typ=" + Type : "") + (Component != null ? " cmp=" + Component.Name : "") + " }";
    }

    public class IntentFilter : Java.Lang.Object
    {
        private readonly List<string> _actions = new List<string>();
        public IntentFilter(string action) { _actions.Add(action); }
        public bool HasAction(string action) => _actions.Contains(action);
    }
}

namespace Android.Content.Res
{
    public enum Orientation
    {
        Portrait = 1,
        Landscape = 2,
    }

    public class Configuration : Java.Lang.Object
    {
        public Orientation Orientation { get; set; } = Orientation.Portrait;
    }

    /// <summary>Resources of a screen of fixed metrics (1080x1920, density 2.625).</summary>
    public class Resources : Java.Lang.Object
    {
        public Util.DisplayMetrics DisplayMetrics { get; } = new Util.DisplayMetrics
        {
            WidthPixels = 1080, HeightPixels = 1920, Density = 2.625f, ScaledDensity = 2.625f,
        };
        public Configuration Configuration { get; } = new Configuration();
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges
    {
        Orientation = 128,
        ScreenSize = 1024,
    }

    public enum LaunchMode
    {
        SingleTask = 2,
    }

    public enum Permission
    {
        Denied = -1,
        Granted = 0,
    }

    [Flags]
    public enum PackageInfoFlags
    {
    }

    public class ApplicationInfo : Java.Lang.Object
    {
        /// <summary>The label of the running activity's [Activity] attribute (the manifest's).</summary>
        public string LoadLabel(PackageManager pm) =>
            System.Reflection.CustomAttributeExtensions.GetCustomAttribute<ActivityAttribute>(Application.ForegroundActivity?.GetType() ?? typeof(object))?.Label;
    }

    public class PackageInfo : Java.Lang.Object
    {
        public string VersionName { get; internal set; }
    }

    public class PackageManager : Java.Lang.Object
    {
        /// <summary>The version is that of the running activity's assembly.</summary>
        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags) =>
            new PackageInfo { VersionName = (Application.ForegroundActivity?.GetType() ?? typeof(object)).Assembly.GetName().Version.ToString(3) };
    }
}
