// Stand-in for Android.OS, Android.Util, Android.Net and Android.Provider: bundles, build info, power, logging, metrics, URIs, Wi-Fi.
using System;
using System.Collections.Generic;

namespace Android.OS
{
    public class Bundle : Java.Lang.Object
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();
        public void PutInt(string key, int value) => _values[key] = value;
        public int GetInt(string key) => _values.TryGetValue(key, out var v) ? (int)v : 0;
        public bool ContainsKey(string key) => _values.ContainsKey(key);
    }

    public enum BuildVersionCodes
    {
        M = 23,
        Q = 29,
    }

    public static class Build
    {
        /// <summary>
        /// Brand, model and version are fixed values here, where Android reads them from the
        /// device's build.
        /// </summary>
        public static string Brand => "Android";
        public static string Model => "Stand-in";

        public static class VERSION
        {
            public static BuildVersionCodes SdkInt => BuildVersionCodes.Q;
            public static string Release => "10";
        }
    }

    public interface IBinder : Runtime.IJavaObject
    {
    }

    public static class Environment
    {
        public const string DirectoryPictures = "Pictures";

        /// <summary>A folder under the stand-in's root (ANDROID_STUB_ROOT).</summary>
        public static Java.IO.File GetExternalStoragePublicDirectory(string type) => Content.Context.Folder(System.IO.Path.Combine("external", type));
    }

    public class PowerManager : Java.Lang.Object
    {
        /// <summary>Test setting: the phone is in power-save mode.</summary>
        public static bool PowerSaveMode { get; set; }

        public bool IsPowerSaveMode => PowerSaveMode;

        /// <summary>The app is not exempt from battery optimisation.</summary>
        public bool IsIgnoringBatteryOptimizations(string packageName) => false;
    }
}

namespace Android.Util
{
    public enum ComplexUnitType
    {
        Sp = 2,
    }

    public enum LogPriority
    {
        Verbose = 2,
        Debug = 3,
        Info = 4,
        Warn = 5,
        Error = 6,
        Assert = 7,
    }

    /// <summary>Writes log lines to standard output.</summary>
    public static class Log
    {
        private static readonly object _gate = new object();

        public static int WriteLine(LogPriority priority, string tag, string msg)
        {
            lock (_gate) Console.WriteLine("[log] " + "??VDIWEA"[(int)priority] + "/" + tag + ": " + msg);
            // Always returns 0, where Android's Log returns the number of bytes written.
            return 0;
        }

        public static int Debug(string tag, string msg) => WriteLine(LogPriority.Debug, tag, msg);
    }

    public class DisplayMetrics : Java.Lang.Object
    {
        public int WidthPixels { get; set; }
        public int HeightPixels { get; set; }
        public float Density { get; set; }
        public float ScaledDensity { get; set; }
    }

    public class Range : Java.Lang.Object
    {
        public Range(int lower, int upper) { Lower = lower; Upper = upper; }
        public int Lower { get; }
        public int Upper { get; }
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        private readonly string _text;
        private Uri(string text) { _text = text; }
        public static Uri Parse(string uriString) => new Uri(uriString);
        public override string ToString() => _text;
    }
}

namespace Android.Net.Http
{
    public class SslError : Java.Lang.Object
    {
    }
}

namespace Android.Net.Wifi
{
    public class WifiManager : Java.Lang.Object
    {
        public MulticastLock CreateMulticastLock(string tag) => new MulticastLock(tag);

        public class MulticastLock : Java.Lang.Object
        {
            private readonly string _tag;
            private int _count;
            internal MulticastLock(string tag) { _tag = tag; }

            public void Acquire()
            {
                _count++;
                Util.Log.Debug("WifiManager", "multicast lock acquired: " + _tag);
            }

            public void Release()
            {
                if (_count == 0) throw new InvalidOperationException("MulticastLock under-locked " + _tag);
                _count--;
                Util.Log.Debug("WifiManager", "multicast lock released: " + _tag);
            }
        }
    }
}

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
        }
    }

    public static class Resource
    {
        public static class Drawable
        {
            public const int IcDialogInfo = 17301659;
        }
    }
}

namespace Java.Util
{
    public class Locale : Java.Lang.Object
    {
        private readonly string _tag;
        private Locale(string tag) { _tag = tag; }

        /// <summary>The phone's language: the process culture, en-US when it has none.</summary>
        public static Locale Default => new Locale(string.IsNullOrEmpty(System.Globalization.CultureInfo.CurrentCulture.Name) ? "en-US" : System.Globalization.CultureInfo.CurrentCulture.Name);

        public string ToLanguageTag() => _tag;
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public const string ActionRequestIgnoreBatteryOptimizations = "android.settings.REQUEST_IGNORE_BATTERY_OPTIMIZATIONS";
    }
}
