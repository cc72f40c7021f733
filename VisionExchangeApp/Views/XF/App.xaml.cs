/*
 * Builds the app's Autofac container, pairs pages with their view models, seeds configuration
 * defaults, publishes services into the app resources and picks the first page. The builder
 * constructor must run first, because every other member resolves services from Container. A
 * session-closed handler sends the user back to SignInPage, then either shows a dialog at once or,
 * while the app is asleep, queues the event for OnResume to show. Open handles incoming links by
 * closing the session and handing parsed query values to SignInPage.
 */
using Autofac;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Reflection;
using VisionExchangeApp.Models.Services.Mirroring;
using VisionExchangeApp.Models.Services.Platform;
using VisionExchangeApp.Models.Services.Screen;
using VisionExchangeApp.Services;
using VisionExchangeApp.Services.Configuration;
using VisionExchangeApp.Services.Network;
using VisionExchangeApp.Services.VisionExchangeAPI;
using VisionExchangeApp.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VisionExchangeApp.Views.XF
{
    public partial class App : Xamarin.Forms.Application
    {
        /// <summary>
        /// True between OnStart or OnResume and the next OnSleep; decides whether a closed-session
        /// dialog is shown now or queued.
        /// </summary>
        private bool _isActive = false;

        /// <summary>
        /// Set only by the builder constructor, after every registration is made.
        /// </summary>
        public IContainer Container { get; private set; }

        /// <summary>
        /// Closed-session events that arrived while the app was asleep; added to and drained only
        /// inside main-thread callbacks, so the list is touched from one thread.
        /// </summary>
        private List<VisionExchangeServiceConnectionClosedEventArgs> _closedEventList =
            new List<VisionExchangeServiceConnectionClosedEventArgs>();

        /// <summary>
        /// Leaves Container unset, so OnStart, OnResume and Open need the builder constructor
        /// instead.
        /// </summary>
        public App()
        {
        }

        /// <summary>
        /// Services resolved here but not registered here, such as ILocalizeService or
        /// IConfigurationService, must already be on the builder passed in, or Resolve throws.
        /// </summary>
        public App(ContainerBuilder builder)
        {
            Current.Resources = new ResourceDictionary();

            // IsInNamespace also matches nested namespaces, so types under Views.XF, this class
            // included, are registered as themselves.
            builder.RegisterAssemblyTypes(typeof(App).GetTypeInfo().Assembly)
                .Where(type => type.IsInNamespace("VisionExchangeApp.Views"))
                .AsSelf();
            builder.RegisterAssemblyTypes(typeof(SignInPageViewModel).GetTypeInfo().Assembly)
                .Where(type => type.IsInNamespace("VisionExchangeApp.ViewModels"))
                .AsSelf();
            // Single instances, so the navigation service that gets the page pairs below is the
            // same one stored in the resources and used by the handlers.
            builder.RegisterType<NavigationService>().As<INavigationService>().SingleInstance();
            builder.RegisterType<ResourceService>().As<IResourceService>().SingleInstance();

            InitializeComponent();

            MainPage = new RootPage();
            // The container is built only after every registration above; later registrations on
            // the builder would not reach it.
            Container = builder.Build();

            if (Device.RuntimePlatform == Device.Android || Device.RuntimePlatform == Device.iOS)
            {
                // CultureInfoの設定（各プラットフォーム）
                CultureInfo.CurrentCulture = Container.Resolve<ILocalizeService>().GetCurrentCultureInfo();
            }

            // Each page is paired with its view model; NavigateAsync later finds pages by type
            // name, such as "SignInPage".
            var navigationService = Container.Resolve<INavigationService>();
            navigationService.RegisterPage(typeof(SignInPage), typeof(SignInPageViewModel));
            navigationService.RegisterPage(typeof(MenuPage), typeof(MenuPageViewModel));
            navigationService.RegisterPage(typeof(ControlPage), typeof(ControlPageViewModel));
            navigationService.RegisterPage(typeof(MirroringPage), typeof(MirroringPageViewModel));
            navigationService.RegisterPage(typeof(SettingPage), typeof(SettingPageViewModel));
            navigationService.RegisterPage(typeof(EulaPage), typeof(EulaPageViewModel));
            navigationService.RegisterPage(typeof(PrivacyPolicyPage), typeof(PrivacyPolicyPageViewModel));
            navigationService.RegisterPage(typeof(DownloadPage), typeof(DownloadPageViewModel));
            navigationService.RegisterPage(typeof(IPAddressHistoryPage), typeof(IPAddressHistoryPageViewModel));
            navigationService.RegisterPage(typeof(AutoResearchPage), typeof(AutoResearchPageViewModel));
            navigationService.RegisterPage(typeof(OSSPage), typeof(OSSPageViewModel));
            navigationService.RegisterPage(typeof(LicenseAgreementPage), typeof(LicenseAgreementPageViewModel));
            navigationService.RegisterPage(typeof(DisclaimerPage), typeof(DisclaimerPageViewModel));
            navigationService.RegisterPage(typeof(ExpirePage), typeof(ExpirePageViewModel));

            // デバイス名が無い場合はプラットフォーム名を入れる
            if (Container.Resolve<IConfigurationService>().Get<string>("DeviceName") == null)
            {
                // Only a null name is replaced; an empty string that is already stored is kept.
                String platformName = Container.Resolve<IPlatformService>().PlatformName;
                Container.Resolve<IConfigurationService>().Set("DeviceName", platformName);
            }

            // アプリケーションIDを付番
            if (string.IsNullOrEmpty(Container.Resolve<IConfigurationService>().Get<string>("ApplicationId")))
            {
                // A new id is made only when none is stored or it is empty, so an existing id is
                // kept.
                Container.Resolve<IConfigurationService>().Set("ApplicationId", Guid.NewGuid().ToString());
            }

            var log = Container.Resolve<Serilog.ILogger>();
            log.Information("Start Application");
            // イベントハンドラを追加する
            Container.Resolve<IVisionExchangeService>().Closed += (s, e) =>
            {
                Container.Resolve<Serilog.ILogger>().Information("Closed Event");
                // A null argument is logged and then ignored, with no navigation and no dialog.
                if (e == null) return;
                Device.BeginInvokeOnMainThread(() =>
                {
                    Container.Resolve<Serilog.ILogger>().Information("Start BeginInvokeOnMainThread");
                    // Neither this call nor NavigateAsync is awaited, so the dialog or queueing
                    // below happens without waiting for them.
                    Container.Resolve<IScreenMirroringService>().StopTaskAsync();
                    Container.Resolve<Serilog.ILogger>().Information("Closed Event occured. Navigate SignInPage");
                    Container.Resolve<INavigationService>().NavigateAsync("SignInPage", true);
                    // The direct cast throws if the event carries any other argument type.
                    var closedEventArgs = (VisionExchangeServiceConnectionClosedEventArgs)e;
                    Container.Resolve<Serilog.ILogger>().Information("Closed Event Message : " + closedEventArgs.Message.ToString());
                    // When asleep, the event is kept and shown by OnResume, so no dialog is lost
                    // while the app is in the background.
                    if (_isActive)
                    {
                        ShowClosedEventDialog(closedEventArgs.Message);
                    }
                    else
                    {
                        _closedEventList.Add(closedEventArgs);
                    }
                    Container.Resolve<Serilog.ILogger>().Information("End BeginInvokeOnMainThread");
                });
            };

            // Registration part 2 : Registration of components requiring App.Current.Resources
            Current.Resources["Logger"] = Container.Resolve<Serilog.ILogger>();
            // Stored under fixed keys so code that reads App.Current.Resources gets the same
            // container instances.
            Current.Resources["NetworkService"] = Container.Resolve<INetworkService>();
            Current.Resources["MirroringService"] = Container.Resolve<IScreenMirroringService>();
            Current.Resources["DialogService"] = Container.Resolve<IDialogService>();
            Current.Resources["VisionExchangeService"] = Container.Resolve<IVisionExchangeService>();
            Current.Resources["NavigationService"] = Container.Resolve<INavigationService>();
            Current.Resources["ResourceService"] = Container.Resolve<IResourceService>();
            Current.Resources["DeviceService"] = Container.Resolve<IDeviceService>();
            Current.Resources["ScreenSizeService"] = Container.Resolve<IScreenSizeService>();
            Current.Resources["ConfigurationService"] = Container.Resolve<IConfigurationService>();

            // LisenceVersionが違うときは使用許諾書を表示する
            if (Container.Resolve<IConfigurationService>().Get<int>("LicenseVersion") == 3)
            {
                // Only a stored LicenseVersion of 3 skips the agreement; any other value opens
                // LicenseAgreementPage first.
                Container.Resolve<INavigationService>().NavigateAsync("SignInPage", true);
            }
            else
            {
                Container.Resolve<INavigationService>().NavigateAsync("LicenseAgreementPage", true);
            }
        }

        public void Open(Uri uri)
        {
            // Links with another scheme or host are ignored; the host is compared
            // case-insensitively.
            if (uri != null && uri.Scheme.Equals("veapp") && uri.Host.ToLower().Equals("jp.co.sony.VisionExchangeApp".ToLower()))
            {
                var query = ParseQueryString(uri.Query);
                // ContinueWith runs whether or not Close succeeds, and navigation is moved back to
                // the main thread. For example, the query "?name=A%20B&x" reaches SignInPage as
                // name "A B" and x "".
                Container.Resolve<IVisionExchangeService>().Close().ContinueWith(e =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Container.Resolve<INavigationService>().NavigateAsync("SignInPage", true, query);
                    });
                });
            }
        }

        /// <summary>
        /// Information gives a session-closed message, Error a disconnected message, and any other
        /// value gives no dialog.
        /// </summary>
        private void ShowClosedEventDialog(VisionExchangeServiceConnectionClosedMessageType message)
        {
           if (message == VisionExchangeServiceConnectionClosedMessageType.Information)
            {
                Container.Resolve<IDialogService>().ShowMessage(
                    Container.Resolve<IResourceService>().GetString("LabelInformation"),
                    Container.Resolve<IResourceService>().GetString("TextBlockSessionClosed"),
                    Container.Resolve<IResourceService>().GetString("ButtonOK")
                    );
            }
            else if (message == VisionExchangeServiceConnectionClosedMessageType.Error)
            {
                Container.Resolve<IDialogService>().ShowMessage(
                    Container.Resolve<IResourceService>().GetString("LabelError"),
                    Container.Resolve<IResourceService>().GetString("TextBlockDisconnected"),
                    Container.Resolve<IResourceService>().GetString("ButtonOK")
                    );
            }
        }

        protected override void OnStart()
        {
            // Notification registration happens on every start, before the app is marked active.
            Container.Resolve<INotificationService>().Regist();
            _isActive = true;
        }

        protected override void OnSleep()
        {
            _isActive = false;
        }

        protected override void OnResume()
        {
            // Marked active first, so events arriving from now on show directly instead of joining
            // the queue.
            _isActive = true;
            Container.Resolve<Serilog.ILogger>().Information("OnResume");
            Device.BeginInvokeOnMainThread(() =>
            {
                // Each queued event gets its own dialog, in the order the events arrived.
                _closedEventList.ForEach(closedEventArgs =>
                {
                    Container.Resolve<Serilog.ILogger>().Information("ShowClosedEventDialog");
                    ShowClosedEventDialog(closedEventArgs.Message);
                });
                // Cleared only after every queued event has been shown, so no event is shown
                // twice.
                _closedEventList.Clear();
            });
        }

        public static Dictionary<string, string> ParseQueryString(string query)
        {
            var result = new Dictionary<string, string>();
            // Only leading '?' characters are removed; empty pieces such as those from "&&" are
            // skipped.
            var kvPairs = query.TrimStart('?').Split(new char[] { '&' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string kvPair in kvPairs)
            {
                // Empty parts are dropped, so "=v" gives key "v" with an empty value, "a=b=c"
                // gives key "a" with an empty value, and "=" gives nothing.
                string[] kv = kvPair.Split(new char[] { '=' }, StringSplitOptions.RemoveEmptyEntries);
                // Keys are trimmed but not URL-decoded, while values are decoded, then trimmed. A
                // repeated key keeps its last value: "?a=1&a=2" gives a = "2".
                if (kv.Length == 2)
                    result[kv[0].Trim()] = WebUtility.UrlDecode(kv[1]).Trim();
                else if (kv.Length > 0)
                    result[kv[0].Trim()] = "";
            }
            // An empty query, which is what a link with no query string gives, yields an empty
            // dictionary.
            return result;
        }
    }
}
