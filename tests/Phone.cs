using System.Diagnostics;
using System.Text;
using Xunit;

namespace VisionExchangeApp.Tests
{
    /// <summary>
    /// Drives the app as the host example joins it: MainActivity on the Android stand-in, with a
    /// tap standing for setting a bound property or executing a bound command on the main loop.
    /// </summary>
    public static class Phone
    {
        public static readonly string Root = Path.Combine(Path.GetTempPath(), "vx-phone-" + Environment.ProcessId);
        static readonly ConsoleTap Output = new ConsoleTap();

        static Phone()
        {
            Environment.SetEnvironmentVariable("ANDROID_STUB_ROOT", Root);
            Console.SetOut(Output);
            Console.SetError(Output);
        }

        /// <summary>Lines the app and the stand-ins printed since the last Start.</summary>
        public static string[] Lines => Output.Lines();

        /// <summary>Starts the app; fresh forgets everything the app stored before.</summary>
        public static void Start(bool fresh = false, params string[] args)
        {
            if (fresh && Directory.Exists(Root)) Directory.Delete(Root, true);
            Output.Clear();
            Host.Program.Start(args);
        }

        public static void Stop()
        {
            Host.Program.Stop();
            Assert.DoesNotContain(Lines, l => l.StartsWith("[main] unhandled"));
        }

        public static Task<T> Run<T>(Func<T> func) => Android.App.Application.MainLoop.InvokeAsync(func);

        public static Task Run(Action action) => Android.App.Application.MainLoop.InvokeAsync(action);

        /// <summary>A tap: the action runs on the main loop, and the test waits for it.</summary>
        public static void Tap(Action action) => Run(action).Wait();

        public static void Back() => Tap(() => Host.Program.Activity.OnBackPressed());

        /// <summary>The page on top: the last modal, else the main page's current page.</summary>
        public static Xamarin.Forms.Page Page => Run(() =>
        {
            var main = Xamarin.Forms.Application.Current.MainPage;
            var modals = main.Navigation.ModalStack;
            return modals.Count > 0 ? modals[modals.Count - 1] : (main as Xamarin.Forms.NavigationPage)?.CurrentPage ?? main;
        }).Result;

        /// <summary>Waits until the page on top is a T and returns its view model.</summary>
        public static TViewModel On<TPage, TViewModel>(int seconds = 20)
        {
            Until(() => Page is TPage, seconds, typeof(TPage).Name);
            return (TViewModel)Page.BindingContext;
        }

        public static bool IsMainPage<TPage>() => Run(() =>
            Xamarin.Forms.Application.Current.MainPage is Xamarin.Forms.NavigationPage n && n.RootPage is TPage).Result;

        public static void Until(Func<bool> done, int seconds = 20, string what = "")
        {
            var watch = Stopwatch.StartNew();
            while (!done())
            {
                Assert.True(watch.Elapsed.TotalSeconds < seconds, "timed out waiting for " + what + "\n" + string.Join("\n", Lines.TakeLast(40)));
                Thread.Sleep(50);
            }
        }

        public static void UntilPrinted(string text, int seconds = 20) => Until(() => Lines.Any(l => l.Contains(text)), seconds, text);

        class ConsoleTap : TextWriter
        {
            readonly StringBuilder _text = new StringBuilder();
            readonly TextWriter _console = Console.Out;
            public override Encoding Encoding => Encoding.UTF8;
            public override void Write(char value) { lock (_text) _text.Append(value); _console.Write(value); }
            public override void Write(string value) { lock (_text) _text.Append(value); _console.Write(value); }
            public override void WriteLine(string value) => Write(value + "\n");
            public string[] Lines() { lock (_text) return _text.ToString().Split('\n'); }
            public void Clear() { lock (_text) _text.Clear(); }
        }
    }

    [CollectionDefinition("Phone", DisableParallelization = true)]
    public class PhoneCollection : ICollectionFixture<RoomDevice>
    {
    }
}
