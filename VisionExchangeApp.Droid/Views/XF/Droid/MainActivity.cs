/*
 * Hosts the Xamarin.Forms app as the Android launcher activity and bridges Android lifecycle,
 * intents and system callbacks into the shared app. OnCreate sets up font scaling, theme, Forms,
 * system broadcast receivers, Serilog logging, global exception logging and an Autofac builder
 * with Android service implementations, then loads the App and picks fonts by culture. The
 * service's Connected and Closed events start and stop a foreground service. OnStart and OnStop
 * check the battery state and may close the session, sharing a flag so one stop-and-start cycle
 * runs the check only once. Resume, pause, stop, activity results and permission results are
 * forwarded to the shared code as messenger messages.
 */
using Acr.UserDialogs;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Autofac;
using Plugin.CurrentActivity;
using Serilog;
using System;
using System.Linq;
using System.Threading.Tasks;
using VisionExchangeApp.Extensions;
using VisionExchangeApp.Infrastructures.Messenger;
using VisionExchangeApp.Services;
using VisionExchangeApp.Services.Network;
using VisionExchangeApp.Services.Platform;
using VisionExchangeApp.Services.VisionExchangeAPI;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific.AppCompat;

using VisionExchangeApp.Models;
using VisionExchangeApp.Models.Loggers;
using VisionExchangeApp.Models.Services;
using VisionExchangeApp.Models.Droid;
using VisionExchangeApp.Models.Services.Mirroring;

namespace VisionExchangeApp.Views.XF.Droid
{
    /// <summary>
    /// SingleTask routes custom-scheme view intents to the running instance through OnNewIntent
    /// instead of creating a new activity, and declaring orientation and screen-size changes keeps
    /// rotation from recreating the activity and rerunning OnCreate.
    /// </summary>
    [Activity(Label = "Vision Exchange App", Icon = "@drawable/ic_launcher", MainLauncher = true, Theme = "@style/MyTheme.Splash", ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize, LaunchMode = LaunchMode.SingleTask)]
    [IntentFilter(new[] { Intent.ActionView },
        Categories = new[] { Intent.CategoryDefault, Intent.CategoryBrowsable },
        DataScheme = "veapp",
        DataHost = "jp.co.sony.VisionExchangeApp")]
    public class MainActivity : FormsAppCompatActivity
    {
        /// <summary>
        /// 電池の最適化不要申請後に再入した際、VEAppにフォーカスが移ってしまう問題への対策フラグ
        /// </summary>
        private bool _requestIgnoringBatteryOptimizations = false;
        /// <summary>
        /// 電池のセーブモードが有効化されているか確認済みの場合にはtrue
        /// </summary>
        private bool _hasCheckedPowerSavedOnStop = false;
        // Both receiver instances are kept in fields so OnDestroy can unregister the exact objects
        // registered in OnCreate.
        private ScreenRotationReceiver _screenRotationReceiver;
        private Android.Content.BroadcastReceiver _shutdownReceiver;
        // Set in OnCreate; until then OnNewIntent ignores incoming links.
        private App _app;

        // For Droid このメソッドは Manifest.xml内でActivity外で起動された際の処理 
        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);
            // Only an absolute URI is handed on; a null, relative or unparsable DataString makes
            // TryCreate return false and the intent is dropped.
            if (_app != null && System.Uri.TryCreate(intent.DataString, UriKind.Absolute, out System.Uri uri))
            {
                _app.Open(uri);
            }
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            //フォントサイズの倍率を計算する。
            //ScaledDensityは端末で設定しているフォントに依存、Densityは端末依存
            Android.Util.DisplayMetrics metrics = Resources.DisplayMetrics;
            // For example, ScaledDensity 3.3 and Density 3.0 give a scale of 1.1, so a user who
            // enlarged system text gets fonts 10% larger through the static
            // FontSizeExtension.Scale.
            var scale = metrics.ScaledDensity / metrics.Density;
            FontSizeExtension.Scale = scale;
            // The tab and toolbar layouts are cleared around base.OnCreate and restored to the
            // real layouts afterwards, before Forms.Init runs.
            FormsAppCompatActivity.TabLayoutResource = 0;
            FormsAppCompatActivity.ToolbarResource = 0;
            Window.RequestFeature(Android.Views.WindowFeatures.ActionBar);
            // The theme has to be set before base.OnCreate to take effect on this window.
            SetTheme(Resource.Style.SplashTheme);
            base.OnCreate(savedInstanceState);
            // ActionBarを透過された後にちらつきが発生するのを防ぐため、ContentPage.Tittleを設定するまで非表示に変更
            FormsAppCompatActivity.TabLayoutResource = Resource.Layout.Tabbar;
            FormsAppCompatActivity.ToolbarResource = Resource.Layout.Toolbar;

            // Must run before the App is created and before any use of Device or
            // Application.Current below.
            Forms.Init(this, savedInstanceState);

            Autofac.ContainerBuilder builder = new Autofac.ContainerBuilder();

            //CurrentActivity Plugin を利用する
            UserDialogs.Init(() => CrossCurrentActivity.Current.Activity);

            // Both receivers are registered on every OnCreate and unregistered in OnDestroy, so
            // each registration has a matching removal.
            IntentFilter filter = new IntentFilter(Intent.ActionShutdown/* android.intent.action.ACTION_SHUTDOWN */);
            _shutdownReceiver = new ShutdownReceiver();
            RegisterReceiver(_shutdownReceiver, filter);

            filter = new IntentFilter(Intent.ActionConfigurationChanged);
            _screenRotationReceiver = new ScreenRotationReceiver();
            RegisterReceiver(_screenRotationReceiver, filter);

            // The static logger is configured before RegisterExceptionHandler so the global
            // handlers write to these sinks.
            Log.Logger = new LoggerConfiguration()
                //log fileをアプリ再インストール時にも維持したいのでExternalに配置
                .WriteTo.ExtendedFileSink(Android.App.Application.Context.GetExternalFilesDir(null).Path + "/Logs", "Log", 90, null) //最大90個のログファイルが作られる
                .WriteTo.AndroidLog()
                .CreateLogger();


            RegisterExceptionHandler();

            // The container gets its own singleton logger with the same sinks, built on first
            // resolve rather than reusing the static Log.Logger.
            builder.Register<ILogger>((c, p) =>
            {
                return new LoggerConfiguration()
                    .WriteTo.ExtendedFileSink(Android.App.Application.Context.GetExternalFilesDir(null).Path + "/Logs", "Log", 90, null)
                    .WriteTo.AndroidLog()
                    .CreateLogger();
            }).SingleInstance();

            // Module registrations come first; in Autofac the last registration for a service
            // wins, so the explicit Android registrations below take precedence for the same
            // interfaces.
            builder.RegisterAssemblyModules(typeof(VisionExchangeApp.Models.Module).Assembly);
            builder.RegisterAssemblyModules(typeof(VisionExchangeApp.Models.Droid.Module).Assembly);
            builder.RegisterType<ImageGalleryService>().As<IImageGalleryService>().SingleInstance();
            builder.RegisterType<LocalizeService>().As<ILocalizeService>().SingleInstance();
            builder.RegisterType<DialogService>().As<IDialogService>().SingleInstance();
            builder.RegisterType<DeviceService>().As<IDeviceService>().SingleInstance();
            builder.RegisterType<NotificationService>().As<INotificationService>().SingleInstance();
            builder.RegisterType<NetworkService>().As<INetworkService>().SingleInstance();

            // The App constructor also sets Application.Current, which the resource lookups later
            // in this method and in the handlers depend on.
            _app = new Views.XF.App(builder);
            LoadApplication(_app);

            // Resize makes the page shrink above the soft keyboard instead of being panned.
            Xamarin.Forms.PlatformConfiguration.AndroidSpecific.Application.UseWindowSoftInputModeAdjust(_app.On<Xamarin.Forms.PlatformConfiguration.Android>(), Xamarin.Forms.PlatformConfiguration.AndroidSpecific.WindowSoftInputModeAdjust.Resize)
                .SendDisappearingEventOnPause(false)  //これが反応してくれないとキーボードの保持がされないので、常にfalse 
                .SendAppearingEventOnResume(false)
                .ShouldPreserveKeyboardOnResume(true); //キーボードの状態復帰はこれにお任せ

            // The as-cast gives null when the entry is not an IVisionExchangeService, and the null
            // check before subscribing covers that case.
            var api = Xamarin.Forms.Application.Current.Resources["VisionExchangeService"] as IVisionExchangeService;

            // Only the exact name ja-JP selects Japanese; zh-Hans or a culture whose parent is
            // zh-Hans, such as zh-Hans-CN, selects Chinese; every other culture, including
            // zh-Hant-TW, gets the English fonts.
            if (System.Globalization.CultureInfo.CurrentCulture.Name == "ja-JP")
            {
                SetJapaneseFont();
            }
            else if (System.Globalization.CultureInfo.CurrentCulture.Name == "zh-Hans" || System.Globalization.CultureInfo.CurrentCulture.Parent.Name == "zh-Hans")
            {
                SetChineseFont();
            }
            else
            {
                SetEnglishFont();
            }
            // VisionExchangeAPI.Connectイベントが発生した（状態が変化した）時の処理
            // isConnectedを参照すれば見れる。
            if (api != null)
            {
                api.Connected += WhenSignedIn;
            }
        }

        private void SetJapaneseFont()
        {
            // Values use the Xamarin.Forms Android form of font file, then '#', then family name,
            // and replace the DefaultRegularFont and DefaultBoldFont resources that pages read.
            Xamarin.Forms.Application.Current.Resources["DefaultRegularFont"] = "SSTJpPro-Regular.otf#SST Japanese Regular";
            Xamarin.Forms.Application.Current.Resources["DefaultBoldFont"] = "SSTJpPro-Bold.otf#SST Japanese Bold";
        }

        private void SetChineseFont()
        {
            // The same font file and family are used for both regular and bold here.
            Xamarin.Forms.Application.Current.Resources["DefaultRegularFont"] = "DFHEI5-V-SONY.ttf#DFHeiW5-A-V-SONY";
            Xamarin.Forms.Application.Current.Resources["DefaultBoldFont"] = "DFHEI5-V-SONY.ttf#DFHeiW5-A-V-SONY";
        }

        private void SetEnglishFont()
        {
            Xamarin.Forms.Application.Current.Resources["DefaultRegularFont"] = "SSTPro-Roman.otf#SST Pro Regular";
            Xamarin.Forms.Application.Current.Resources["DefaultBoldFont"] = "SSTPro-Roman.otf#SST Pro Bold";
        }

        //未ハンドルの例外は最後に処理したいので、Logで処理する
        private void RegisterExceptionHandler()
        {
            //注意: こちらはUIスレッドでも発生する可能性がある
            AppDomain.CurrentDomain.UnhandledException += (s, e) => {
                // CloseAndFlush writes buffered log events before the process can end and leaves
                // Serilog with a silent logger, so later Log calls write nothing.
                Log.Error(e.ExceptionObject as Exception, "Unhandled exception");
                Log.CloseAndFlush();
            };

            //UIスレッドで発生したunhandleされた例外を受け取る
            Android.Runtime.AndroidEnvironment.UnhandledExceptionRaiser += (s, e) => {
                // Handled is not set, so the exception still propagates after being logged.
                Log.Error(e.Exception, "Android Unhandled exception");
                Log.CloseAndFlush();
            };

            //非同期でUnhandledされた
            // The app keeps running after an unobserved exception, so the log stays open.
            TaskScheduler.UnobservedTaskException += (s, e) => {
                // The exception is only logged and is not marked observed.
                Log.Error(e.Exception, "TaskScheduler Unhandled exception");
            };
        }

        // Subscribed to Connected in OnCreate and removed in OnDestroy.
        private void WhenSignedIn(object s, EventArgs e)
        {
            //切断時等の際も処理が走ってしまい加えてそれがIOのコールバック扱いとなる際があるので、
            Device.BeginInvokeOnMainThread(() =>
            {
                // Resolved again inside the lambda because it runs later on the main thread.
                var api = Xamarin.Forms.Application.Current.Resources["VisionExchangeService"] as IVisionExchangeService;

                if (api != null)
                {
                    // Subscribed on each sign-in and removed again in WhenSignedOut, so only one
                    // handler is attached per session.
                    api.Closed += WhenSignedOut;
                }

                // Calling StartService for a service that is already running gives it another
                // start command instead of creating a second instance.
                StartService(new Intent(this, typeof(ForegroundService)));
            });
        }

        // Reached through the Closed subscription made in WhenSignedIn, including when
        // CheckPowerStatus closes the session.
        private void WhenSignedOut(object s, EventArgs e)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                var api = Xamarin.Forms.Application.Current.Resources["VisionExchangeService"] as IVisionExchangeService;
                if (api != null)
                {
                    api.Closed -= WhenSignedOut;
                }

                // Stops the foreground service started in WhenSignedIn.
                StopService(new Intent(this, typeof(ForegroundService)));
            });
        }

        /// <summary>
        /// バックプレスを制御する
        /// 処理が重いのでなるべく使わない
        /// </summary>
        public override void OnBackPressed()
        {
            // The top page of the non-modal navigation stack decides whether back is intercepted.
            var navigation = Xamarin.Forms.Application.Current.MainPage.Navigation;
            var currentPage = navigation.NavigationStack.Last();
            // Message系のModal画面でバックプレスを押した際にアプリ全体がバックするのではなく、Backしないようにする
            if (currentPage is IPreventBackPress && navigation.ModalStack.Count == 0)
            {
                // The whole task goes to the background instead of the activity finishing, so the
                // app and its session stay alive; with a modal open, base handling runs instead.
                MoveTaskToBack(true);
                return;
            }
            base.OnBackPressed();
        }

        // Androidのライフサイクルに合わせてフォーグラウンドに入ったらメッセージを送信する。
        // 以下、他ライフサイクルも同様

        protected override void OnStart()  
        {
            base.OnStart();

            // The flag is true only when OnStop's check just closed the session, so that cycle
            // skips a second check.
            if (!_hasCheckedPowerSavedOnStop)
            {
                // Pause or Stopを跨がずStartになった場合、直接ログイン処理が呼ばれるため先に帰っておく
                CheckPowerStatus();
            }
            // Reset on every start so the next cycle checks again.
            _hasCheckedPowerSavedOnStop = false;

            // Runs on every start, but the flag inside limits it to one request per activity
            // instance.
            RequestIgnoringBatteryOptimizations();
        }

        private void RequestIgnoringBatteryOptimizations()
        {
            // The battery-optimization APIs below exist only from API 23.
            if (Android.OS.BuildVersionCodes.M > Build.VERSION.SdkInt) // Android.OS.BuildVersionCodes.M  = API level 23
            {
                return;
            }

            // Never reset in this class, so once the settings screen has been launched it is not
            // launched again by this instance.
            if (_requestIgnoringBatteryOptimizations)
            {
                return;
            }

            try
            {
                var powerManager = (PowerManager)GetSystemService(Context.PowerService);
                bool isIgnoring = powerManager.IsIgnoringBatteryOptimizations(PackageName);
                // For example, a device that still applies battery optimization to this package
                // returns false here and opens the system request screen.
                if (!isIgnoring) // バッテリー最適化が 有効になっているか (trueが最適化"無効")
                {
                    var intent = new Intent();
                    intent.SetAction(Android.Provider.Settings.ActionRequestIgnoreBatteryOptimizations);

                    // The system request action needs a package URI naming this app.
                    intent.SetData(Android.Net.Uri.Parse("package:" + PackageName));
                    StartActivity(intent);

                    // Set only after StartActivity succeeds; if launching throws, the flag stays
                    // false and the next OnStart tries again.
                    _requestIgnoringBatteryOptimizations = true;
                }
            }
            catch (Exception ex)
            {
                //注意: アプリローンチ時にActivity引っかけて申請に飛ばすので、バックエンドでXamarin.Forms.Application.Current.MainPage.DisplayAlertしようとすると落ちます
                var dialogService = Xamarin.Forms.Application.Current.Resources["DialogService"] as IDialogService;
                // Any failure in the request is reported with a message instead of being rethrown.
                var resourceService = Xamarin.Forms.Application.Current.Resources["ResourceService"] as VisionExchangeApp.Services.IResourceService;
                dialogService.ShowMessage(resourceService.GetString(""), resourceService.GetString("LabelBatteryOptimizations"), "OK");
            }
        }

        protected override void OnResume()
        {
            base.OnResume();
            // Each lifecycle callback sends a DroidLifeCycleNotify with its state, with this
            // activity as sender, so shared code can react without referencing Android types.
            var messenger = new FormsMessenger();
            var data = new DroidLifeCycleNotify
            { State = DroidLifeCycleState.ActivityResumed };
            messenger.Send(data, this);
        }

        // Returns false only when it closed the session; devices below API 23 and every case not
        // meeting the condition below return true.
        private bool CheckPowerStatus()
        {
            if (Android.OS.Build.VERSION.SdkInt < Android.OS.BuildVersionCodes.M)
            {
                return true;
            }
            var powerManager = (PowerManager)GetSystemService(Context.PowerService);
            var isIgnoringBatteryOptimizations = powerManager.IsIgnoringBatteryOptimizations(PackageName);
            bool powerSaving = powerManager.IsPowerSaveMode; // 省電力モードが有効になっているか

            var api = Xamarin.Forms.Application.Current.Resources["VisionExchangeService"] as IVisionExchangeService;
            // 省電力モードが未許可、且つ省電力モードがon、且つログイン済み
            if (api != null && api.IsConnected && (!isIgnoringBatteryOptimizations) && powerSaving)
            {
                var dialogService = Xamarin.Forms.Application.Current.Resources["DialogService"] as IDialogService;
                var navigationService = Xamarin.Forms.Application.Current.Resources["NavigationService"] as INavigationService;
                var resourceService = Xamarin.Forms.Application.Current.Resources["ResourceService"] as VisionExchangeApp.Services.IResourceService;
                var mirroringService = Xamarin.Forms.Application.Current.Resources["MirroringService"] as IScreenMirroringService;
                // Mirroring and capture are stopped before the session is closed.
                if (mirroringService != null)
                {
                    mirroringService.StopTaskAsync();     //ミラーリングとキャプチャを停止
                }
                // Closing the session raises Closed, which stops the foreground service through
                // WhenSignedOut.
                api.Close();
                if (navigationService != null)
                {
                    // Navigation back to the sign-in page is started before the explanation dialog
                    // is shown.
                    navigationService.NavigateAsync("SignInPage", true);
                }
                dialogService.ShowMessage(resourceService.GetString("LabelLogout"), resourceService.GetString("TextPowerSavedSessionClosed"), "OK");
                return false;
            }

            return true;
        }

        protected override void OnPause()
        {
            base.OnPause();
            var messenger = new FormsMessenger();
            var data = new DroidLifeCycleNotify
            { State = DroidLifeCycleState.ActivityPaused };
            messenger.Send(data, this);
        }

        protected override void OnStop()
        {
            base.OnStop();
            var messenger = new FormsMessenger();
            var data = new DroidLifeCycleNotify
            { State = DroidLifeCycleState.ActivityStopped };
            messenger.Send(data, this);

            // For example, a connected device in power-save mode closes the session here, setting
            // the flag true so the following OnStart skips its check and resets the flag.
            _hasCheckedPowerSavedOnStop = !CheckPowerStatus();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            // Cleanup mirrors OnCreate: stop mirroring, unregister both receivers and stop the
            // foreground service.
            var mirroringService = Xamarin.Forms.Application.Current.Resources["MirroringService"] as IScreenMirroringService;
            mirroringService.StopTaskAsync();     //ミラーリングとキャプチャを停止
            UnregisterReceiver(_screenRotationReceiver);
            UnregisterReceiver(_shutdownReceiver);
            StopService(new Intent(this, typeof(ForegroundService)));

            var api = Xamarin.Forms.Application.Current.Resources["VisionExchangeService"] as IVisionExchangeService;
            if (api != null)
            {
                // Both handlers are removed before Close, so the Closed event raised here no
                // longer reaches WhenSignedOut; the service was already stopped explicitly above.
                api.Connected -= WhenSignedIn;
                api.Closed -= WhenSignedOut;
                api.Close();
            }
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            //カメラロールの選択
            if (requestCode == ImageGalleryService.GalleryRequestCode)
            {
                var messenger = new FormsMessenger();
                // The result intent is passed on as is, so it can be null when the user cancels
                // the picker.
                var message = new SelectedImageMessage() { Permission = data, Result = resultCode };
                messenger.Send(message, this);
            }
            //画面キャプチャ要求に対する許可
            else
            {
                var messenger = new FormsMessenger();
                var message = new ScreenCaptureIntentMessage { Permission = data, Result = resultCode };
                messenger.Send(message, this);
            }
        }

        /// <summary>
        /// 指定したパーミッションに対する許可をダイアログから選択した後によばれるイベント
        /// </summary>
        /// <param name="requestCode">パーミッションリクエストのコード</param>
        /// <param name="permissions">対象のパーミッション</param>
        /// <param name="grantResults">パーミッションの許可結果</param>
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {
            // Both branches send the same PermissionResultMessage, so subscribers receive every
            // permission result whatever its request code.
            if (requestCode == PlatformService.PermissionRequestCode)
            {
                var messenger = new FormsMessenger();
                var message = new PermissionResultMessage { permissions = permissions, grantResults = grantResults };
                messenger.Send(message, this);
            }
            else
            {
                var messenger = new FormsMessenger();
                var message = new PermissionResultMessage { permissions = permissions, grantResults = grantResults };
                messenger.Send(message, this);
            }
        }
    }
}
