// Stand-in for Xamarin.Forms.Platform.Android.Forms: Init puts the platform services (main loop, timers, sizes) in place.
using System;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Xamarin.Forms.Internals;
using AppCompat = Xamarin.Forms.Platform.Android.AppCompat;

namespace Xamarin.Forms.Platform.Android
{
    public static class Forms
    {
        public static void Init(Context activity, Bundle bundle)
        {
            var metrics = activity.Resources.DisplayMetrics;
            Device.PlatformServices = new AndroidPlatformServices();
            Device.Info = new AndroidDeviceInfo(metrics.WidthPixels, metrics.HeightPixels, metrics.Density);
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();

            // The platform's own renderers first, so that the app's [assembly: ExportRenderer] win.
            var registered = Registrar.Registered;
            registered.Register(typeof(Button), typeof(ButtonRenderer));
            registered.Register(typeof(Entry), typeof(EntryRenderer));
            registered.Register(typeof(ListView), typeof(ListViewRenderer));
            registered.Register(typeof(TableView), typeof(TableViewRenderer));
            registered.Register(typeof(WebView), typeof(WebViewRenderer));
            registered.Register(typeof(MasterDetailPage), typeof(AppCompat.MasterDetailPageRenderer));
            registered.Register(typeof(TextCell), typeof(TextCellRenderer));
            registered.Register(typeof(SwitchCell), typeof(SwitchCellRenderer));
            registered.Register(typeof(EntryCell), typeof(EntryCellRenderer));
            registered.Register(typeof(ViewCell), typeof(ViewCellRenderer));
            Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
        }

        private sealed class SystemResourcesProvider : ISystemResourcesProvider
        {
            public IResourceDictionary GetSystemResources() => new ResourceDictionary();
        }

        private sealed class AndroidDeviceInfo : DeviceInfo
        {
            public AndroidDeviceInfo(int width, int height, double density)
            {
                PixelScreenSize = new Size(width, height);
                ScaledScreenSize = new Size(width / density, height / density);
                ScalingFactor = density;
                // The orientation is set once from the screen size at Init and is not updated on
                // rotation, unlike Xamarin.Forms.
                CurrentOrientation = width > height ? DeviceOrientation.Landscape : DeviceOrientation.Portrait;
            }

            public override Size PixelScreenSize { get; }
            public override Size ScaledScreenSize { get; }
            public override double ScalingFactor { get; }
        }

        /// <summary>Runs the main-thread work of Xamarin.Forms on the Android stand-in's main loop.</summary>
        private sealed class AndroidPlatformServices : IPlatformServices
        {
            private static readonly HttpClient _http = new HttpClient();

            private static MainLoop Loop => global::Android.App.Application.MainLoop;

            public bool IsInvokeRequired => !Loop.IsMainThread;

            /// <summary>
            /// Always Light here, while Android's value follows the system's night mode.
            /// </summary>
            public OSAppTheme RequestedTheme => OSAppTheme.Light;

            public string RuntimePlatform => Device.Android;

            public void BeginInvokeOnMainThread(Action action) => Loop.Post(action);

            public void StartTimer(TimeSpan interval, Func<bool> callback)
            {
                void Tick()
                {
                    if (callback()) Loop.PostDelayed(Tick, interval);
                }
                Loop.PostDelayed(Tick, interval);
            }

            public Ticker CreateTicker() => new LoopTicker();

            public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

            public string GetHash(string input) => GetMD5Hash(input);

            public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();

            /// <summary>Android's sizes (sp) of the named font sizes.</summary>
            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
            {
                NamedSize.Micro => 10,
                NamedSize.Small => 14,
                NamedSize.Medium => 17,
                NamedSize.Large => 22,
                NamedSize.Body => 16,
                NamedSize.Caption => 12,
                NamedSize.Header => 96,
                NamedSize.Title => 24,
                NamedSize.Subtitle => 16,
                _ => 14,
            };

            /// <summary>
            /// Always Color.Default here, whatever the name, where Xamarin.Forms maps names to
            /// Android system colors.
            /// </summary>
            public Color GetNamedColor(string name) => Color.Default;

            public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
            {
                var response = await _http.GetAsync(uri, cancellationToken);
                return response.IsSuccessStatusCode ? await response.Content.ReadAsStreamAsync(cancellationToken) : null;
            }

            /// <summary>
            /// Throws here, where Xamarin.Forms gives the app's isolated storage.
            /// </summary>
            public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException("No isolated storage in the Android stand-in");

            /// <summary>
            /// Only printed here, while Xamarin.Forms starts an Android activity to view the URI.
            /// </summary>
            public void OpenUriAction(Uri uri) => Console.WriteLine("[activity] open " + uri);

            public void QuitApplication() => Console.WriteLine("[activity] quit");

            /// <summary>
            /// Always zero here, where Xamarin.Forms measures the element's native view.
            /// </summary>
            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(Size.Zero);
        }

        /// <summary>Animation frames at 60 Hz on the main loop.</summary>
        private sealed class LoopTicker : Ticker
        {
            private Timer _timer;

            protected override void EnableTimer() =>
                _timer = new Timer(_ => global::Android.App.Application.MainLoop.Post(() => SendSignals()), null, 0, 16);

            protected override void DisableTimer()
            {
                _timer?.Dispose();
                _timer = null;
            }
        }
    }

    public static class ColorExtensions
    {
        public static global::Android.Graphics.Color ToAndroid(this Color color) =>
            new global::Android.Graphics.Color(Channel(color.R), Channel(color.G), Channel(color.B), Channel(color.A));

        private static int Channel(double value) => (int)Math.Round(255 * Math.Clamp(value, 0, 1));
    }
}
