/*
 * Settings values are read from configuration into reactive properties, and each property then
 * writes its value back through a subscription. Six navigation commands are built from one shared
 * source and either push an in-app page through the navigation service or open an external page
 * through the platform service. The constructor's order matters: loaded values must be in place
 * before the write-back subscriptions attach, because each subscription replays the current value
 * on attach.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;
using Reactive.Bindings;
using VisionExchangeApp.Models.Services.Platform;
using VisionExchangeApp.Services;
using VisionExchangeApp.Services.Configuration;

namespace VisionExchangeApp.ViewModels
{
    /// <summary>
    /// Backs the settings page. Each editable value is loaded from configuration in the constructor
    /// and written back on every change.
    /// </summary>
    public class SettingPageViewModel
    {
        /// <summary>
        /// RaiseLatestValueOnSubscribe makes each Subscribe below fire once immediately, so the
        /// loaded values are written straight back to configuration.
        /// </summary>
        private const ReactivePropertyMode DefaultMode =
            ReactivePropertyMode.DistinctUntilChanged | ReactivePropertyMode.RaiseLatestValueOnSubscribe;

        private INavigationService _navigationService;
        private IPlatformService _platformService;
        private IConfigurationService _configurationService;
        /// <summary>
        /// Task.Delay reads this as milliseconds, so each navigation command stays busy for half a
        /// second after its handler returns.
        /// </summary>
        private readonly int DELAY_TIME = 500;

        /// <summary>
        /// Unlike the other settings, this one is built without DefaultMode and starts as null; the
        /// null check in its write-back keeps that initial value out of configuration.
        /// </summary>
        public ReactiveProperty<string> DeviceName { get; } = new ReactiveProperty<string>();

        public ReactiveProperty<bool> EnableDomainLogin { get; } = new ReactiveProperty<bool>(false, DefaultMode);

        public ReactiveProperty<bool> EnableUserTokenAuthentication { get; } = new ReactiveProperty<bool>(false, DefaultMode);

        public ReactiveProperty<string> UserToken { get; } = new ReactiveProperty<string>("", DefaultMode);

        public ReactiveProperty<bool> EnableHardwareCodec { get; } = new ReactiveProperty<bool>(true, DefaultMode);

        /// <summary>
        /// Shared always-true source, so all six navigation commands share the one busy state:
        /// while one is running, all of them are disabled, which blocks double navigation.
        /// </summary>
        private ReactiveProperty<bool> ShareSource { get; } = new ReactiveProperty<bool>(true, DefaultMode);

        public SettingPageViewModel(INavigationService navigationService, IPlatformService platformService, IConfigurationService configurationService)
        {
            _navigationService = navigationService;
            _platformService = platformService;
            _configurationService = configurationService;

            // App name and version are read once from the platform service and are never written
            // to configuration.
            AppName = new ReactiveProperty<string>(platformService.AppName, DefaultMode);
            AppVersion = new ReactiveProperty<string>(platformService.AppVersion, DefaultMode);

            // These assignments come before the Subscribe calls below, so the first replayed value
            // written back is the loaded one and not the constructor default. For example, a
            // stored EnableHardwareCodec of false is written back as false, not true.
            DeviceName.Value = _configurationService.Get<string>("DeviceName");
            UserToken.Value = _configurationService.Get<string>("UserToken");
            EnableDomainLogin.Value = _configurationService.Get<bool>("EnableDomainLogin");
            EnableUserTokenAuthentication.Value = _configurationService.Get<bool>("EnableUserTokenAuthentication");
            // Absent setting defaults to hardware encoding on, the same default the mirroring page
            // applies.
            EnableHardwareCodec.Value = _configurationService.Get<bool?>("EnableHardwareCodec") ?? true;

            // All six commands share ShareSource, so while any one is executing, all six report
            // they cannot execute.
            NavigateOSSCommand = ShareSource.ToAsyncReactiveCommand();
            NavigateEulaCommand = ShareSource.ToAsyncReactiveCommand();
            NavigateUserManualCommand = ShareSource.ToAsyncReactiveCommand();
            NavigatePrivacyPolicyCommand = ShareSource.ToAsyncReactiveCommand();
            NavigateHowToBroadcastCommand = ShareSource.ToAsyncReactiveCommand();
            NavigateAccesibilityConformityReportCommand = ShareSource.ToAsyncReactiveCommand();

            // The handler starts navigation without awaiting it. The delay is what keeps the
            // command busy, since the handler itself returns at once.
            NavigateOSSCommand.Subscribe(async _ =>
            {
                OnNavigateOSS();
                await Task.Delay(DELAY_TIME);
            });
            NavigateEulaCommand.Subscribe(async _ =>
            {
                OnNavigateEula();
                await Task.Delay(DELAY_TIME);
            });
            NavigateUserManualCommand.Subscribe(async _ =>
            {
                OnNavigateUserManual();
                await Task.Delay(DELAY_TIME);
            });
            NavigateHowToBroadcastCommand.Subscribe(async _ =>
            {
                OnNavigateHowToBroadcast();
                await Task.Delay(DELAY_TIME);
            });
            NavigatePrivacyPolicyCommand.Subscribe(async _ =>
            {
                OnNavigatePrivacyPolicy();
                await Task.Delay(DELAY_TIME);
            });
            NavigateAccesibilityConformityReportCommand.Subscribe(async _ =>
            {
                OnNavigateAccesibilityConformityReportCommand();
                await Task.Delay(DELAY_TIME);
            });

            // Null names and tokens are not persisted, so clearing configuration through a null
            // value never happens here.
            DeviceName.Subscribe(e =>
            {
                // The value is read from the property rather than from the lambda argument; both
                // hold the same value when this runs.
                if (DeviceName.Value != null)
                {
                    _configurationService.Set<string>("DeviceName", DeviceName.Value);
                }
            });
            UserToken.Subscribe(e =>
            {
                if (UserToken.Value != null)
                {
                    _configurationService.Set<string>("UserToken", UserToken.Value);
                }
            });
            EnableDomainLogin.Subscribe(e =>
            {
                // Stored as a plain bool, with no nullable fallback, unlike the codec setting
                // below.
                _configurationService.Set<bool>("EnableDomainLogin", EnableDomainLogin.Value);
            });
            EnableUserTokenAuthentication.Subscribe(e =>
            {
                _configurationService.Set<bool>("EnableUserTokenAuthentication", EnableUserTokenAuthentication.Value);
            });
            EnableHardwareCodec.Subscribe(e =>
            {
                // Stored as bool? to match the Get<bool?> reads here and on the mirroring page.
                // The property never holds null, so once this page has been constructed the key
                // always holds an explicit value, and the true default no longer comes into play
                // there.
                _configurationService.Set<bool?>("EnableHardwareCodec", EnableHardwareCodec.Value);
            });
        }

        public ReactiveProperty<string> AppName { get; }

        public ReactiveProperty<string> AppVersion { get; }

        public AsyncReactiveCommand NavigateOSSCommand { get; }

        public AsyncReactiveCommand NavigateEulaCommand { get; }

        public AsyncReactiveCommand NavigateUserManualCommand { get; }

        public AsyncReactiveCommand NavigatePrivacyPolicyCommand { get; }

        public AsyncReactiveCommand NavigateHowToBroadcastCommand { get; }

        public AsyncReactiveCommand NavigateAccesibilityConformityReportCommand { get; }

        private void OnNavigateOSS()
        {
            // These in-app pages use the navigation service, while the manual, privacy policy and
            // conformity report pages open externally through the platform service.
            _navigationService.NavigateAsync("OSSPage", false, null);
        }

        private void OnNavigateEula()
        {
            _navigationService.NavigateAsync("EulaPage", false, null);
        }

        private void OnNavigateUserManual()
        {
            // Chooses the manual language from the exact culture name. Only "ja-JP" and "zh-Hans"
            // match; every other culture, including other Chinese or Japanese variants, gets
            // English.
            switch (CultureInfo.CurrentCulture.Name)
            {
                case "ja-JP":
                    _platformService.OpenUrl("https://help.example/manual/v1/ja/index.html");
                    return;
                case "zh-Hans":
                    _platformService.OpenUrl("https://help.example/manual/v1/zh-cn/index.html");
                    return;
            }
            // Reached only when neither case matched, because each matching case returns before
            // this point.
            _platformService.OpenUrl("https://help.example/manual/v1/en/index.html");
        }

        private void OnNavigateHowToBroadcast()
        {
            // The page name is passed to the navigation service as it stands; the command for it
            // is NavigateHowToBroadcastCommand.
            _navigationService.NavigateAsync("TutorialReplayKit2Page", false, null);
        }

        private void OnNavigatePrivacyPolicy()
        {
            // Opened through the platform service, so this page appears outside the app's
            // navigation stack.
            _platformService.OpenUrl("https://www.vendor.example/privacy-policy/");
        }

        private void OnNavigateAccesibilityConformityReportCommand()
        {
            // Like the privacy policy, this opens a fixed external address whatever the current
            // culture, unlike the user manual.
            _platformService.OpenUrl("https://pro.vendor.example/about-us/accessibility/declaration/vision-exchange-app");
        }
    }
}
