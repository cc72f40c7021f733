/*
 * Backs the controller page, which hosts the controller web app at a URL built here and drives it
 * by sending JavaScript strings through the CallJavaScript delegate that the view fills in. The
 * constructor builds that URL from the connection, the locale, the device model and the screen
 * size, and wires two reactive chains. IsLoaded shows or dismisses a loading dialog and sets
 * PageState from the system state. PageState then raises the meeting, video-call and icon flags,
 * or closes the connection on Error. NavigateTo refreshes the icon settings from SystemInfo each
 * time the page is shown.
 */
using Reactive.Bindings;
using Serilog;
using System;
using System.Reactive.Linq;
using System.Text;
using System.Threading.Tasks;
using VisionExchangeApp.Models.Services.Mirroring;
using VisionExchangeApp.Models.Services.Screen;
using VisionExchangeApp.Services;
using VisionExchangeApp.Services.Configuration;
using VisionExchangeApp.Services.Network;
using VisionExchangeApp.Services.VisionExchangeAPI;
using VisionExchangeApp.Services.VisionExchangeAPI.Data;

namespace VisionExchangeApp.ViewModels
{
    /// <summary>
    /// コントローラページのビューモデルクラス
    /// </summary>
    public class ControlPageViewModel : INavigationAware
    {
        private readonly INavigationService _navigationService;

        /// <summary>
        /// Connection to the system. It supplies SystemInfo, the address, the port, the token and
        /// the connection state that the URL, the flags and the teardown all read.
        /// </summary>
        private readonly IVisionExchangeService _veService;

        /// <summary>
        /// Mirroring is stopped both on confirmed sign-out and when PageState turns to Error while
        /// connected.
        /// </summary>
        private readonly IScreenMirroringService _mirroringService;
        
        private readonly IImageGalleryService _imageGalleryService;

        private readonly IDialogService _dialogService;

        private readonly IResourceService _resourceService;

        private readonly IConfigurationService _configurationService;

        private readonly IDeviceService _deviceService;

        private readonly INetworkService _networkService;

        private readonly ILogger _logger;

        /// <summary>
        /// Handle of the loading dialog that is currently open, or null. The IsLoaded handler
        /// disposes it to dismiss the dialog, and checks it for null so it does not open a second
        /// one.
        /// </summary>
        private IDisposable _loadingDialog;

        /// <summary>
        /// Milliseconds each asynchronous command stays busy after its action, which keeps its
        /// buttons disabled during page transitions.
        /// </summary>
        private readonly int DELAY_TIME = 500;

        /// <summary>
        /// Milliseconds the loading dialog stays up after the page reports that it has loaded,
        /// before it is dismissed.
        /// </summary>
        private readonly int DISPLAY_WAITING_TIME = 2000;

        /// <summary>
        /// Appliance systems whose version parses below this value enable the video-call item
        /// during a meeting, whatever the conference mode.
        /// </summary>
        private readonly System.Version VE_VERSION_1_1 = System.Version.Parse("1.1");

        /// <summary>
        /// From this version on, the URL carries isClientApp=true, Auto conference mode also
        /// enables video calls, and a call request can be turned into a warning dialog.
        /// </summary>
        private readonly System.Version VE_VERSION_1_4 = System.Version.Parse("1.4");

        /// <summary>
        /// JavaScriptを呼び出すためのデリゲート
        /// </summary>
        public ReactiveProperty<Action<string>> CallJavaScript { get; } = new ReactiveProperty<Action<string>>();
        
        /// <summary>
        /// コントローラーページのURI
        /// </summary>
        public ReactiveProperty<Uri> ControllerUrl { get; } = new ReactiveProperty<Uri>();

        /// <summary>
        /// コマンドの実行可否
        /// </summary>
        private ReactiveProperty<bool> ShareSource { get; } = new ReactiveProperty<bool>(true);

        /// <summary>
        /// javascriptによるページ情報
        /// </summary>
        public ReactiveProperty<ControllerPageState> PageState { get; } = new ReactiveProperty<ControllerPageState>(ControllerPageState.Loading);

        /// <summary>
        /// メニューを開く状態を判定
        /// </summary>
        public ReactiveProperty<bool> IsOpenMenu { get; } = new ReactiveProperty<bool>(false);

        /// <summary>
        /// ページタイトル
        /// </summary>
        public ReactiveProperty<string> PageTitle { get; } = new ReactiveProperty<string>(string.Empty);

        /// <summary>
        /// ロード済みかどうか判定
        /// </summary>
        public ReactiveProperty<bool> IsLoaded { get; } = new ReactiveProperty<bool>(false);

        /// <summary>
        /// 会議中（本体）か判定
        /// </summary>
        public ReactiveProperty<bool> IsDuringMeetingFromMainUnit { get; } = new ReactiveProperty<bool>(false);

        /// <summary>
        /// 会議中（POD）か判定
        /// </summary>
        public ReactiveProperty<bool> IsDuringMeetingFromPod { get; } = new ReactiveProperty<bool>(false);
        
        /// <summary>
        /// ビデオ会議機能が有効か判定
        /// </summary>
        public ReactiveProperty<bool> IsEnableVideoConference { get; } = new ReactiveProperty<bool>(false);

        /// <summary>
        /// アイコンを表示するか判定
        /// </summary>
        public ReactiveProperty<bool> IsEnableControllerIcon { get; } = new ReactiveProperty<bool>(false);

        /// <summary>
        /// VisionExchangeのバージョン
        /// </summary>
        public ReactiveProperty<string> VisionExchangeVersion { get; } = new ReactiveProperty<string>();

        /// <summary>
        /// サイドメニュー「サインアウト」ボタンコマンド
        /// </summary>
        public AsyncReactiveCommand SignOutCommand { get; } = new AsyncReactiveCommand();

        /// <summary>
        /// メニューを開くボタンコマンド
        /// </summary>
        public ReactiveCommand OpenMenuCommand { get; } = new ReactiveCommand();

        /// <summary>
        /// 画像フォルダを開くボタンコマンド
        /// </summary>
        public ReactiveCommand OpenFolderCommand { get; } = new ReactiveCommand();

        /// <summary>
        /// Controller画面のJavaScript呼び出しコマンド
        /// </summary>
        public AsyncReactiveCommand<string> CallControllerPageFunctionCommand { get; }

        /// <summary>
        /// サイドメニューのJavaScript呼び出しコマンド
        /// </summary>
        public AsyncReactiveCommand<string> CallSideMenuFunctionCommand { get; }

        /// <summary>
        /// ビデオ会議呼出が有効か判定
        /// </summary>
        public ReactiveProperty<bool> EnableCallVideoIcon { get; } = new ReactiveProperty<bool>(true);

        /// <summary>
        /// ホワイトボード追加が有効か判定
        /// </summary>
        public ReactiveProperty<bool> EnableAddWhiteboardIcon { get; } = new ReactiveProperty<bool>(true);

        /// <summary>
        /// 参加者表示が有効か判定
        /// </summary>
        public ReactiveProperty<bool> EnableShowParticipantsIcon { get; } = new ReactiveProperty<bool>(true);

        /// <summary>
        /// お知らせ表示が有効か判定
        /// </summary>
        public ReactiveProperty<bool> EnableShowNotificationIcon { get; } = new ReactiveProperty<bool>(true);

        /// <summary>
        /// 【閉じる】ボタンが有効か判定
        /// </summary>
        public ReactiveProperty<bool> EnableShutdownIcon { get; } = new ReactiveProperty<bool>(true);

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="navigationService"></param>
        /// <param name="veRestService"></param>
        /// <param name="mirroringService"></param>
        /// <param name="imageGalleryService"></param>
        /// <param name="dialogService"></param>
        /// <param name="resourceService"></param>
        /// <param name="configurationService"></param>
        /// <param name="deviceService"></param>
        /// <param name="screenSizeService"></param>
        /// <param name="networkService"></param>
        /// <param name="localizeService"></param>
        /// <param name="logger"></param>
        public ControlPageViewModel(INavigationService navigationService,
                                    IVisionExchangeService veRestService,
                                    IScreenMirroringService mirroringService,
                                    IImageGalleryService imageGalleryService,
                                    IDialogService dialogService,
                                    IResourceService resourceService,
                                    IConfigurationService configurationService,
                                    IDeviceService deviceService,
                                    IScreenSizeService screenSizeService,
                                    INetworkService networkService,
                                    ILocalizeService localizeService,
                                    ILogger logger)
        {
            _navigationService = navigationService;
            _veService = veRestService;
            _mirroringService = mirroringService;
            _imageGalleryService = imageGalleryService;
            _dialogService = dialogService;
            _resourceService = resourceService;
            _configurationService = configurationService;
            _deviceService = deviceService;
            _networkService = networkService;

            // Set logger
            _logger = logger;

            // Optional suffix for the URL. It stays empty unless both screen dimensions are
            // numbers, so a NaN in either drops both. For a height of 800 and a width of 1280 it
            // becomes "&screenHeight=800&screenWidth=1280".
            System.Text.StringBuilder screenSize = new System.Text.StringBuilder();
            if (!double.IsNaN(screenSizeService.GetScreenHeight) && !double.IsNaN(screenSizeService.GetScreenWidth))
            {
                screenSize.Append("&screenHeight=");
                screenSize.Append(screenSizeService.GetScreenHeight.ToString());
                screenSize.Append("&screenWidth=");
                screenSize.Append(screenSizeService.GetScreenWidth.ToString());
            }

            // A version that cannot be parsed counts as older. Versions 1.4 and later also receive
            // isClientApp=true.
            if (!string.IsNullOrEmpty(_veService.SystemInfo.SoftwareVersion) && System.Version.TryParse(_veService.SystemInfo.SoftwareVersion, out var softwareVersion) && softwareVersion >= VE_VERSION_1_4)
            {
                // SystemInfo is read here, so the service must already hold system information
                // when this view model is constructed. The query string carries the access token,
                // the two-letter language code of the current culture (for example LCID=ja), the
                // device model pair and the screen suffix.
                ControllerUrl.Value = new Uri($"https://{_veService.Domain}:{_veService.Port}/controller/controllerwebapp/?isClientApp=true&token={_veService.AccessToken}&LCID={localizeService.GetCurrentCultureInfo().TwoLetterISOLanguageName}&isTitlebarVisible=false&{GetDeviceModelNameQueryParam()}{screenSize.ToString()}");
            }
            else
            {
                // Same URL without isClientApp. It is used for versions below 1.4 and for versions
                // that are empty or cannot be parsed.
                ControllerUrl.Value = new Uri($"https://{_veService.Domain}:{_veService.Port}/controller/controllerwebapp/?token={_veService.AccessToken}&LCID={localizeService.GetCurrentCultureInfo().TwoLetterISOLanguageName}&isTitlebarVisible=false&{GetDeviceModelNameQueryParam()}{screenSize.ToString()}");
            }

            // サインアウトボタンのコマンドを登録
            SignOutCommand.Subscribe(async _ =>
            {
                // The sign-out itself happens in the confirmation dialog's callback inside
                // OnSignOut, not directly in this handler.
                OnSignOut();

                // 遷移中なのでボタンを押せないようにする
                await Task.Delay(DELAY_TIME);
            });

            // Both JavaScript commands are built from the same ShareSource. While either one is
            // executing, including its DELAY_TIME wait, both report that they cannot execute, so a
            // second tap on either is ignored.
            CallControllerPageFunctionCommand = ShareSource.ToAsyncReactiveCommand<string>();
            CallControllerPageFunctionCommand.Subscribe(async function =>
            {
                // The argument is sent as-is after the callPage prefix, with no state check,
                // unlike the side-menu path below.
                CallControllerPageFunction(function);

                // 遷移中なのでボタンを押せないようにする
                await Task.Delay(DELAY_TIME);
            });

            CallSideMenuFunctionCommand = ShareSource.ToAsyncReactiveCommand<string>();
            CallSideMenuFunctionCommand.Subscribe(async function =>
            {
                // Side-menu calls pass through the whiteboard transition, the call-to-warning
                // rewrite and the PageState gate in CallSideMenuFunction before any script is
                // sent.
                CallSideMenuFunction(function);

                // 遷移中なのでボタンを押せないようにする
                await Task.Delay(DELAY_TIME);
            });

            // 「画像フォルダを開く」ボタンのコマンドを登録
            OpenFolderCommand.Subscribe(OnOpenPicturesFolder);

            // 「メニューを開く」ボタン押下時の処理
            OpenMenuCommand.Subscribe(OpenMenu);

            // ロード状態に応じてローディングダイアログを表示・非表示にする
            IsLoaded.Subscribe(async isLoaded =>
            {
                // ReactiveProperty pushes its current value when subscribed, so this handler runs
                // immediately with false, and the loading dialog appears as soon as the view model
                // is built.
                if (isLoaded)
                {
                    // If SystemInfo is null, PageState keeps its current value, but the images are
                    // still preloaded and the dialog is still dismissed after the wait.
                    if (_veService.SystemInfo != null)
                    {
                        // Only Meeting and Neutral change the page state. Any other system state
                        // leaves PageState as it was, initially Loading.
                        switch (_veService.SystemInfo.State)
                        {
                            // 会議中
                            case SystemState.Meeting:
                                PageState.Value = ControllerPageState.Meeting;
                                break;
                            // 待機中
                            case SystemState.Neutral:
                                PageState.Value = ControllerPageState.Neutral;
                                break;
                        }
                        _logger.Information("isLoaded SystemInfo.State:" + PageState.ToString());
                    }
                    //ページからイメージを取得して、キャッシュしておく
                    PreLoadImage();

                    //ページがロードされた後、少し待ってからローディングダイアログを閉じる
                    await Task.Delay(DISPLAY_WAITING_TIME);
                    // Clearing the field after disposing lets a later false from IsLoaded open a
                    // fresh dialog.
                    _loadingDialog?.Dispose();
                    _loadingDialog = null;
                }
                else
                {
                    // This guard keeps repeated false values from stacking several loading
                    // dialogs.
                    if (_loadingDialog == null)
                    {
                        // The dialog text is the localized LabelLoading string.
                        _loadingDialog = _dialogService.ShowLoading(_resourceService.GetString("LabelLoading"));
                    }
                }
            });

            // This also runs once at subscription with the initial Loading state. Loading matches
            // neither branch, so nothing changes until IsLoaded or the page sets a new state.
            PageState.Subscribe(state =>
            {
                // 会議中
                if (state == ControllerPageState.Meeting)
                {
                    // サイドメニュー1「ビデオ会議呼出」
                    // 本体
                    if (_veService.SystemInfo.SystemType == SystemType.Appliance)
                    {
                        // None of the meeting flags set in this handler are lowered here. Once a
                        // Meeting state has been seen, they stay true.
                        IsDuringMeetingFromMainUnit.Value = true;

                        // 本体・Ver1.1未満なら、「ビデオ会議呼出」を有効にする
                        System.Version veVersion;
                        // For an appliance whose version parses below 1.1, for example "1.0",
                        // video calls are enabled regardless of RemoteConferenceMode.
                        if (!string.IsNullOrEmpty(_veService.SystemInfo.SoftwareVersion) && System.Version.TryParse(_veService.SystemInfo.SoftwareVersion, out veVersion)
                            && veVersion < VE_VERSION_1_1)
                        {
                            IsEnableVideoConference.Value = true;
                            // Returning here skips the conference-mode checks, the
                            // EnableCallVideoIcon filter and IsEnableControllerIcon for these
                            // older appliances.
                            return;
                        }
                    }
                    else
                    {
                        // Every SystemType other than Appliance is treated as a meeting joined
                        // from the POD.
                        IsDuringMeetingFromPod.Value = true;
                    }

                    // ビデオ会議が有効なら、「ビデオ会議呼出」を有効にする
                    if (_veService.SystemInfo.RemoteConferenceMode == RemoteConferenceMode.VideoConference)
                    {
                        IsEnableVideoConference.Value = true;
                    }

                    // Ver1.4以降はAutoでも有効にする
                    if (!string.IsNullOrEmpty(_veService.SystemInfo.SoftwareVersion) && System.Version.TryParse(_veService.SystemInfo.SoftwareVersion, out var softwareVersion) && softwareVersion >= VE_VERSION_1_4)
                    {
                        // Example: version "1.4" in Auto mode enables video calls. Version "1.3"
                        // in Auto mode leaves the flag as it was, because Auto is not
                        // VideoConference.
                        if (_veService.SystemInfo.RemoteConferenceMode == RemoteConferenceMode.Auto)
                        {
                            IsEnableVideoConference.Value = true;
                        }
                    }

                    // アイコンの状態を反映
                    IsEnableVideoConference.Value = IsEnableVideoConference.Value && EnableCallVideoIcon.Value;

                    // サイドメニュー4「Controller」は会議中、常に有効
                    IsEnableControllerIcon.Value = true;
                }
                else if (state == ControllerPageState.Error)
                {
                    // The teardown runs only while the service is still connected, so an Error
                    // that arrives after disconnection does nothing. Mirroring is stopped before
                    // the connection is closed with the Error message type.
                    if (_veService.IsConnected)
                    {
                        //接続中にエラー状態になったなら、画面ミラーリングを中断して切断する
                        _logger.Information("logout because controller has lost connection");
                        _mirroringService.StopTaskAsync();
                        _veService.Close(new VisionExchangeServiceConnectionClosedEventArgs() {
                            Message = VisionExchangeServiceConnectionClosedMessageType.Error
                        });
                    }
                }
            });
        }

        /// <summary>
        /// ナビゲーション時に呼ばれるメソッド
        /// </summary>
        /// <param name="param"></param>
        public void NavigateTo(object param)
        {
            // アイコンの状態を反映
            SetIconStates();


            // Copies the raw version string for display. It is not parsed here, so an unparsable
            // value is shown as it is.
            VisionExchangeVersion.Value = _veService.SystemInfo.SoftwareVersion;

            // 会議中の場合は、iframeをリロードして表示を更新する
            if (IsDuringMeetingFromPod.Value || IsDuringMeetingFromMainUnit.Value)
            {
                // The meeting flags are raised only by the PageState handler, so this reload
                // happens only after a Meeting state has been seen. It reloads the document of the
                // first iframe in the hosted page.
                CallJavaScript?.Value("document.getElementsByTagName('iframe')[0].contentDocument.location.reload(true)");
            }
        }

        /// <summary>
        /// ナビゲーションに呼ばれるメソッド
        /// </summary>
        public void NavigateFrom()
        {
        }

        /// <summary>
        /// サインアウト処理
        /// </summary>
        private void OnSignOut()
        {
            // ユーザ確認のダイアログを出す
            _dialogService.ShowMessage(
                                       _resourceService.GetString("LabelLogout"),
                                       _resourceService.GetString("LabelConfirmLogout"),
                                       _resourceService.GetString("LabelLogout"),
                                       _resourceService.GetString("ButtonCancel"),
                                       result =>
                                       {
                                           // Cancelling leaves everything unchanged. On
                                           // confirmation, the connection is closed with null
                                           // arguments rather than the Error reason used by the
                                           // PageState handler, mirroring is stopped, and the
                                           // sign-in page becomes the main page.
                                           if (result)
                                           {
                                               // サインアウト
                                               _veService.Close(null);

                                               //画面ミラーリングを中断する
                                               _mirroringService.StopTaskAsync();

                                               // サインイン画面へ遷移
                                               _navigationService.NavigateAsync("SignInPage",isMainPage: true);
                                           }
                                       });
        }

        /// <summary>
        /// 画像フォルダを開く処理
        /// </summary>
        private void OnOpenPicturesFolder()
        {
            // Opening the folder is handled entirely by the gallery service.
            _imageGalleryService.ShowImageGallery();
        }

        /// <summary>
        /// 「メニューを開く」ボタン押下時の処理
        /// </summary>
        private void OpenMenu()
        {
            // Toggles the side menu. Both JavaScript call paths below also force it closed before
            // sending script.
            if (IsOpenMenu.Value)
            {
                IsOpenMenu.Value = false;
            }
            else
            {
                IsOpenMenu.Value = true;
            }
        }

        /// <summary>
        /// jsの呼出処理
        /// </summary>
        /// <param name="function"></param>
        private void CallControllerPageFunction(string function)
        {
            // The argument is appended after "callPage." and followed by a semicolon, so it must
            // already be a complete call expression, including its parentheses.
            IsOpenMenu.Value = false;
            // jsの呼出
            CallJavaScript.Value($"window['VEApp'].callPage.{function};");
        }

        /// <summary>
        /// jsのサイドメニュー呼出処理
        /// </summary>
        /// <param name="function"></param>
        private void CallSideMenuFunction(string function)
        {
            // The steps run in this order: close the menu, move to the meeting page for a
            // whiteboard request made outside a meeting, swap a call for the warning dialog where
            // needed, and finally send the call only if the current PageState allows it.
            IsOpenMenu.Value = false;

            // ホワイトボード
            if (function == "onClickWhiteboard()" && PageState.Value != ControllerPageState.Meeting)
            {
                // コントローラ画面を遷移
                CallJavaScript.Value("window['VEApp'].sidemenu.transitionToMeetingPage();");
            }

            // Ver1.4以降の通話呼出時は、必要に応じて警告ダイアログの表示に切り替える
            if (IsNeedChangeCallFunction(function))
            {
                // Example: "onClickCall()" on version 1.4, with no stored opt-out and a public
                // key, becomes "showWarnDialog()". That name is then gated by its own, narrower
                // rule in IsEnabledCallingFunction.
                function = "showWarnDialog()";
            }

            // A whiteboard request still reaches the page after the transition script above,
            // because "onClickWhiteboard()" is always allowed.
            if (IsEnabledCallingFunction(function))
            {
                // 非アクティブボタンのクリック制御
                // jsの呼出
                CallJavaScript.Value($"window['VEApp'].sidemenu.{function};");
            }
        }

        /// <summary>
        /// 現在のControllerPage状態からサイドメニューボタンが呼び出し可能か判定
        /// </summary>
        /// <param name="function"></param>
        /// <returns></returns>
        private bool IsEnabledCallingFunction(string function)
        {
            // Starts as allowed, so any function name that is not listed in the switch is always
            // sent.
            bool result = true;
            switch (function)
            {
                // 会議画面表示中は、会議画面への遷移を行わない
                case "transitionToMeetingPage()":
                    if (PageState.Value == ControllerPageState.Meeting)
                    {
                        result = false;
                    }
                    break;
                case "onClickCall()":
                    // A plain call is blocked while PageState is any of these seven states.
                    if (PageState.Value == ControllerPageState.Contacts
                        || PageState.Value == ControllerPageState.History
                        || PageState.Value == ControllerPageState.Input
                        || PageState.Value == ControllerPageState.VCSetting
                        || PageState.Value == ControllerPageState.LyncSignIn
                        || PageState.Value == ControllerPageState.LyncContacts
                        || PageState.Value == ControllerPageState.LyncSetting)
                    {
                        result = false;
                    }
                    break;
                case "showWarnDialog()":
                    // The warning dialog is blocked only on the three Lync states. It can
                    // therefore still open from Contacts, History, Input or VCSetting, where a
                    // plain call would be refused.
                    if (PageState.Value == ControllerPageState.LyncSignIn
                        || PageState.Value == ControllerPageState.LyncContacts
                        || PageState.Value == ControllerPageState.LyncSetting)
                    {
                        result = false;
                    }
                    break;
                case "onClickNotification()":
                    if (PageState.Value == ControllerPageState.Notifications)
                    {
                        result = false;
                    }
                    break;
                case "onClickParticipants()":
                    if (PageState.Value == ControllerPageState.Participants)
                    {
                        result = false;
                    }
                    break;
                // The whiteboard item is never blocked here; its meeting-page transition is
                // handled by the caller.
                case "onClickWhiteboard()":
                    break;
            }
            return result;
        }

        /// <summary>
        ///  通話呼出時に警告ダイアログの表示に切り替えるかどうか判定
        /// </summary>
        /// <param name="function"></param>
        /// <returns></returns>
        private bool IsNeedChangeCallFunction(string function)
        {
            // An empty or malformed version counts as older than 1.4.
            System.Version veVersion;
            // Only "onClickCall()" can be rewritten, and only when the version parses to 1.4 or
            // later. A null version makes TryParse return false, so nothing is rewritten.
            if (System.Version.TryParse(_veService.SystemInfo.SoftwareVersion, out veVersion) && veVersion >= VE_VERSION_1_4 && function == "onClickCall()")
            {
                // The opt-out is stored as a string. Only null, an empty string or exactly "false"
                // lets the warning show; "true", or any other text such as "False", suppresses it.
                string doNotShowAgainLyncWarn = _configurationService.Get<string>("DoNotShowAgainLyncWarn");
                if ((string.IsNullOrEmpty(doNotShowAgainLyncWarn) || doNotShowAgainLyncWarn == "false") &&
                    _networkService.GetIsPublicKey())
                {
                    // The warning also requires GetIsPublicKey to return true. Otherwise the
                    // original call is kept.
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// スナップショット画面の画像を事前に読み込む
        /// </summary>
        private void PreLoadImage()
        {
            // The base path uses IPAddress rather than the Domain used by the controller URL, and
            // points at the image folder of the snapshot web app.
            string rootPath = $"https://{_veService.IPAddress}:{_veService.Port}/snapshot/snapshotwebapp/assets/img";

            // アイコン画像を事前に読み込んでおく
            CallJavaScript.Value("window.VEAppIcons = new Object();");
            // The holder object created just above must exist before these assignments. Each Image
            // is created before its src is set; setting src starts the download, and keeping the
            // objects on window keeps them referenced afterwards.
            CallJavaScript.Value("window['VEAppIcons'].icon_delete_snapshot = new Image();");
            CallJavaScript.Value("window['VEAppIcons']['icon_delete_snapshot'].src='" + rootPath + "/icon_delete_snapshot.png'");

            CallJavaScript.Value("window['VEAppIcons'].icon_clear_contens = new Image();");
            // The second icon follows the same two steps, under its own property name.
            CallJavaScript.Value("window['VEAppIcons']['icon_clear_contens'].src='" + rootPath + "/icon_clear_contens.png'");
        }

        /// <summary>
        /// アイコン各種の状態を反映する
        /// </summary>
        private void SetIconStates()
        {
            // 各アイコン表示の状態を取得&パラメータへ格納
            EnableCallVideoIcon.Value = _veService.SystemInfo.MeetingPageSetting.MeetingControlBarSetting.EnableCallVideo;
            // These values are re-read from SystemInfo every time NavigateTo runs, so changes to
            // the meeting page settings on the system show up the next time the page is shown.
            EnableAddWhiteboardIcon.Value = _veService.SystemInfo.MeetingPageSetting.MeetingControlBarSetting.EnableAddWhiteboard;
            EnableShowNotificationIcon.Value = _veService.SystemInfo.MeetingPageSetting.MeetingControlBarSetting.EnableShowNotification;
            EnableShutdownIcon.Value = _veService.SystemInfo.MeetingPageSetting.MeetingControlBarSetting.EnableShutdown;

            // ビデオ会議の有効状態と「ビデオ会議呼出」アイコンの状態を反映
            IsEnableVideoConference.Value = IsEnableVideoConference.Value && EnableCallVideoIcon.Value;
            // 「参加者表示」アイコンは常に非表示
            EnableShowParticipantsIcon.Value = false;
        }

        /// <summary>
        /// デバイス情報をパラメータに変換し、それを返却する
        /// </summary>
        /// <returns>デバイス情報をパラメータに変換した文字列</returns>
        private string GetDeviceModelNameQueryParam()
        {
            // Only an exactly empty model name is left out. Any other value yields
            // "DeviceModelName=" followed by the raw name, with no escaping, which is placed
            // directly into the URL.
            string queryParam = string.Empty;
            string deviceModelName = _deviceService.GetDeviceModelName();

            if (deviceModelName != string.Empty)
            {
                queryParam = "DeviceModelName=" + deviceModelName;
            }
            return queryParam;
        }
    }
}
