/*
 * Backs the main menu. It reads the user's permission list from configuration to decide whether
 * mirroring, remote control and image download are available, and binds the menu commands that
 * navigate to those pages, open the image gallery or sign out. The constructor computes the
 * permissions first, so that only the permitted navigation commands are rebuilt on the shared
 * ShareSource and cannot run while another one is busy. OnAppear recomputes the permission flags
 * each time the page appears, without rebuilding the commands. NavigateTo fills in the status bar
 * text and shows a notification when the page was reached through automatic login.
 */
using Reactive.Bindings;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using VisionExchangeApp.Models.Services.Mirroring;
using VisionExchangeApp.Services;
using VisionExchangeApp.Services.Configuration;
using VisionExchangeApp.Services.VisionExchangeAPI;
using VisionExchangeApp.Services.VisionExchangeAPI.Data;

namespace VisionExchangeApp.ViewModels
{
    /// <summary>
    /// MenuPageのViewModelクラス
    /// </summary>
    public class MenuPageViewModel : INavigationAware, IPageAppearing
    {
        private readonly INavigationService _navigationService;

        private readonly IVisionExchangeService _veRestService;

        private readonly IScreenMirroringService _mirroringService;

        private readonly IConfigurationService _configurationService;

        private readonly IImageGalleryService _imageGalleryService;

        private readonly IDialogService _dialogService;

        private readonly IResourceService _resourceService;

        private readonly INotificationService _notificationService;

        private readonly ILogger _logger;

        /// <summary>
        /// Milliseconds each asynchronous command stays busy after its action, which keeps its
        /// buttons disabled during navigation.
        /// </summary>
        private readonly int DELAY_TIME = 500;

        /// <summary>
        /// 画面ミラーリング可否判定
        /// </summary>
        public ReactiveProperty<bool> CanMirroring { get; } = new ReactiveProperty<bool>(false);
        /// <summary>
        /// 遠隔会議制御可否判定
        /// </summary>
        public ReactiveProperty<bool> CanControl { get; } = new ReactiveProperty<bool>(false);
        /// <summary>
        /// 画像データ送信可否判定
        /// </summary>
        public ReactiveProperty<bool> CanDownload { get; } = new ReactiveProperty<bool>(true);
        /// <summary>
        /// コマンドの実行可否
        /// </summary>
        private ReactiveProperty<bool> ShareSource { get; } = new ReactiveProperty<bool>(true);
        /// <summary>
        /// 画像データ送信リンクボタンコマンド
        /// </summary>
        public AsyncReactiveCommand<string> NavigateDownloadCommand { get; } = new AsyncReactiveCommand<string>();
        /// <summary>
        /// 遠隔会議制御リンクボタンコマンド
        /// </summary>
        public AsyncReactiveCommand<string> NavigateControlCommand { get; } = new AsyncReactiveCommand<string>();
        /// <summary>
        /// 画面ミラーリングリンクボタンコマンド
        /// </summary>
        public AsyncReactiveCommand<string> NavigateMirroringCommand { get; } = new AsyncReactiveCommand<string>();
        /// <summary>
        /// サインアウトボタンコマンド
        /// </summary>
        public AsyncReactiveCommand SignOutCommand { get; } = new AsyncReactiveCommand();
        /// <summary>
        /// 画像フォルダを開くボタンコマンド
        /// </summary>
        public ReactiveCommand OpenFolderCommand { get; } = new ReactiveCommand();
        /// <summary>
        /// ステータスバーに表示する情報
        /// </summary>
        public ReactiveProperty<string> StateInformation { get; } = new ReactiveProperty<string>();

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public MenuPageViewModel(INavigationService navigationService,
                                 IVisionExchangeService veRestService,
                                 IScreenMirroringService mirroringService,
                                 IConfigurationService configurationService,
                                 IImageGalleryService imageGalleryService,
                                 IDialogService dialogService,
                                 IResourceService resourceService,
                                 INotificationService notificationService,
            ILogger logger)
        {
            _notificationService = notificationService;

            _navigationService = navigationService;
            _veRestService = veRestService;
            _mirroringService = mirroringService;

            _configurationService = configurationService;

            _imageGalleryService = imageGalleryService;

            _dialogService = dialogService;

            _resourceService = resourceService;

            // Set logger
            _logger = logger;

            // ボタンの状態を変更する
            ChangeButtonState();

            // 画面ミラーリングリンクボタンにコマンドを登録
            if (CanMirroring.Value)
            {
                // ChangeButtonState must run before this point, because it sets the flags checked
                // here. A permitted command is replaced by one built on ShareSource, so it shares
                // the busy state with the other permitted navigation commands. A command that is
                // not permitted keeps the instance created at its declaration, which has no shared
                // source.
                NavigateMirroringCommand = ShareSource.ToAsyncReactiveCommand<string>();
            }

            // 遠隔会議制御リンクボタンにコマンドを登録
            if (CanControl.Value)
            {
                NavigateControlCommand = ShareSource.ToAsyncReactiveCommand<string>();
            }

            // 画像データ送信リンクボタンにコマンドを登録
            if (CanDownload.Value)
            {
                NavigateDownloadCommand = ShareSource.ToAsyncReactiveCommand<string>();
            }

            // 遠隔会議制御リンクボタンのコマンドを登録
            NavigateControlCommand.Subscribe(async page =>
            {
                // The page name comes from the command parameter and is passed on unchanged.
                OnNavigate(page);

                // 遷移中なのでボタンを押せないようにする
                await Task.Delay(DELAY_TIME);
            });

            // 画像データ送信リンクボタンのコマンドを登録
            NavigateDownloadCommand.Subscribe(async page =>
            {
                OnNavigate(page);

                // 遷移中なのでボタンを押せないようにする
                await Task.Delay(DELAY_TIME);
            });

            // 画面ミラーリングリンクボタンのコマンドを登録
            NavigateMirroringCommand.Subscribe(async page =>
            {
                OnNavigate(page);

                // 遷移中なのでボタンを押せないようにする
                await Task.Delay(DELAY_TIME);
            });

            // サインアウトボタンのコマンドを登録
            SignOutCommand.Subscribe(async _ =>
            {
                // The actual sign-out happens in the confirmation callback inside OnSignOut.
                OnSignOut();

                // 遷移中なのでボタンを押せないようにする
                await Task.Delay(DELAY_TIME);
            });

            // 画像フォルダを開くボタンのコマンドを登録
            OpenFolderCommand.Subscribe(OnOpenPicturesFolder);
        }

        /// <summary>
        /// ナビゲーション時に呼ばれるメソッド
        /// </summary>
        /// <param name="param"></param>
        public void NavigateTo(object param)
        {
            // The status text is set only for users with Control permission. Otherwise it keeps
            // its previous value, which starts as null.
            if (CanControl.Value)
            {
                // Uses the configured local device name, or "unknown" when it is null or empty,
                // joined with "@" to the system's device name. For a local name "Tab" and a system
                // name "Room1", the text reads "Tab@Room1".
                string deviceName = string.IsNullOrEmpty(_configurationService.Get<string>("DeviceName")) ? "unknown" : _configurationService.Get<string>("DeviceName");
                StateInformation.Value = deviceName + "@" + _veRestService.SystemInfo.DeviceName;
            }

            // 自動ログインの場合に通知を表示する
            if ((bool)param)
            {
                //ログイン終了をログに記録する
                _logger.Information("End AutoLogin");
                // param must be a boxed bool. A null or non-bool value makes the cast above throw,
                // and true means the page was reached through automatic login.
                _notificationService.AddRequest(_resourceService.GetString("LabelInformation")
                                               ,String.Empty
                                               ,_resourceService.GetString("LabelAutoLoginMessage")
                                               ,1.0
                                               );
            }
        }

        /// <summary>
        /// ナビゲーションに呼ばれるメソッド
        /// </summary>
        public void NavigateFrom()
        {
        }

        /// <summary>
        /// ページのロード時に行う処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void OnAppear(object sender, EventArgs e)
        {
            // ボタンの状態を変更する
            ChangeButtonState();
        }

        /// <summary>
        /// ナビゲートするメソッド
        /// </summary>
        /// <param name="page"></param>
        private void OnNavigate(string page)
        {
            // Navigation goes to whatever page name the command parameter carries; nothing here
            // checks it against the permissions.
            _navigationService.NavigateAsync(page);
        }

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
                                           // Cancelling leaves the connection, mirroring and
                                           // navigation unchanged.
                                           if (result)
                                           {
                                               //ログアウトをログに記録する
                                               _logger.Information("OnSignOut");

                                               // ログアウトして、サインイン画面に戻る
                                               _veRestService.Close(null);

                                               //画面ミラーリングを中断する
                                               _mirroringService.StopTaskAsync();

                                               // isMainPage is true so that the sign-in page is
                                               // the main page again, with its modals.
                                               _navigationService.NavigateAsync("SignInPage",isMainPage:true);
                                           }
                                       });
        }

        private void OnOpenPicturesFolder()
        {
            // Opening the folder is handled entirely by the gallery service.
            _imageGalleryService.ShowImageGallery();
        }

        /// <summary>
        /// 権限に応じてボタンの状態を変更する
        /// </summary>
        private void ChangeButtonState()
        {
            // A null permission list leaves all three flags unchanged. On first construction, that
            // means mirroring and control stay off while download stays on.
            var userPermission = _configurationService.Get<List<UserPermission>>("UserPermission");

            if (userPermission != null)
            {
                // Each flag is a membership test on the list, so duplicate entries make no
                // difference.
                CanMirroring.Value = userPermission.Any(e => e == UserPermission.Mirroring);
                CanControl.Value = userPermission.Any(e => e == UserPermission.Control);

                System.Version veVersion;
                // Systems whose minor version is 2 or higher grant image transfer through
                // Download. Older systems, and any version that is missing or unparsable, tie it
                // to Control. For example, "1.2" and "2.0" check Download and "1.1" checks
                // Control.
                if (!string.IsNullOrEmpty(_veRestService.SystemInfo.SoftwareVersion) && System.Version.TryParse(_veRestService.SystemInfo.SoftwareVersion, out veVersion))
                {
                    // The test passes when Major is above 1 or Minor is at least 2. For "1.10" the
                    // minor part is 10, so Download is checked.
                    if (veVersion.Major > 1 || veVersion.Minor >= 2)
                    {
                        CanDownload.Value = userPermission.Any(e => e == UserPermission.Download);
                    }
                    else
                    {
                        CanDownload.Value = userPermission.Any(e => e == UserPermission.Control);
                    }
                }
                else
                {
                    CanDownload.Value = userPermission.Any(e => e == UserPermission.Control);
                }
            }
        }
    }
}
