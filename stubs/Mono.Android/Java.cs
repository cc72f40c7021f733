// Stand-in for Java's runtime types in Mono.Android (Java.Lang, Java.Interop, Java.IO, Java.Util.Concurrent): plain .NET types.
using System;
using System.Diagnostics;
using System.Threading;

namespace Java.Lang
{
    /// <summary>Base of every Android object.</summary>
    public class Object : Android.Runtime.IJavaObject, IDisposable
    {
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// This releases nothing, since the stub has no Java peer; in Mono.Android, disposing frees
        /// the object's JNI reference.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
        }
    }

    public class Exception : System.Exception
    {
        public Exception(string message = null) : base(message) { }
    }

    public class IllegalStateException : Exception
    {
        public IllegalStateException(string message = null) : base(message) { }
    }

    public class IllegalArgumentException : Exception
    {
        public IllegalArgumentException(string message = null) : base(message) { }
    }

    public static class JavaSystem
    {
        private static readonly Stopwatch _clock = Stopwatch.StartNew();

        /// <summary>Monotonic nanoseconds.</summary>
        public static long NanoTime() => (long)(_clock.ElapsedTicks * (1_000_000_000.0 / Stopwatch.Frequency));
    }
}

namespace Java.Interop
{
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Constructor)]
    public sealed class ExportAttribute : Attribute
    {
        public ExportAttribute(string name = null) { Name = name; }
        public string Name { get; }
    }

    public static class JavaObjectExtensions
    {
        public static T JavaCast<T>(this Android.Runtime.IJavaObject instance) where T : class => (T)(object)instance;
    }
}

namespace Java.IO
{
    public class IOException : Java.Lang.Exception
    {
        public IOException(string message = null) : base(message) { }
    }

    public class File : Java.Lang.Object
    {
        public File(string path) { Path = path; }
        public string Path { get; }
        public string AbsolutePath => System.IO.Path.GetFullPath(Path);
        public override string ToString() => Path;
    }
}

namespace Java.Util.Concurrent
{
    public sealed class TimeUnit : Java.Lang.Object
    {
        private readonly long _nanosPerUnit;
        private TimeUnit(long nanosPerUnit) { _nanosPerUnit = nanosPerUnit; }
        public static TimeUnit Nanoseconds { get; } = new TimeUnit(1);
        public static TimeUnit Milliseconds { get; } = new TimeUnit(1_000_000);

        /// <summary>Sleeps at least the duration (whole milliseconds, rounded up), as Java does.</summary>
        public void Sleep(long duration) => Thread.Sleep((int)((duration * _nanosPerUnit + 999_999) / 1_000_000));
    }
}

namespace Android.Runtime
{
    public interface IJavaObject
    {
    }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute
    {
    }

    public class RaiseThrowableEventArgs : EventArgs
    {
        public RaiseThrowableEventArgs(System.Exception exception) { Exception = exception; }
        public System.Exception Exception { get; }
    }

    public static class AndroidEnvironment
    {
        /// <summary>Raised for an exception that escapes an action on the main loop.</summary>
        public static event EventHandler<RaiseThrowableEventArgs> UnhandledExceptionRaiser;

        internal static void Raise(System.Exception exception) => UnhandledExceptionRaiser?.Invoke(null, new RaiseThrowableEventArgs(exception));
    }
}
