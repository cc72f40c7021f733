/*
 * Drives a screen-mirroring page. A toggle bound to IsMirroring starts or stops mirroring, and the
 * mirroring service's StateChanged event feeds back into IsMirroring and the panel flags. Because
 * IsMirroring is both input and output, the start and stop handlers check the service state before
 * acting. _mainScreen and _subScreen hold panel ids and existence flags taken from the first
 * meeting. They are refreshed when mirroring starts with Control permission, or when a stored id
 * is still EmptyPanelId before content is shown. Sign-out asks for confirmation before it closes
 * the connection, stops mirroring and navigates to the sign-in page.
 */
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Reactive.Bindings;
using Serilog;
using VisionExchangeApp.Models.Infrastructures.Environment;
using VisionExchangeApp.Models.Services.Mirroring;
using VisionExchangeApp.Models.Services.Platform;
using VisionExchangeApp.Services;
using VisionExchangeApp.Services.Configuration;
using VisionExchangeApp.Services.VisionExchangeAPI;
using VisionExchangeApp.Services.VisionExchangeAPI.Data;

namespace VisionExchangeApp.ViewModels
{
    public class MirroringPageViewModel : INavigationAware
    {
        private const string MainScreenKey = "mainScreen";
        private const string SubScreenKey = "subScreen";
        /// <summary>
        /// ResolvePanelId compares stored ids against this value to decide whether the panel list
        /// must be fetched again.
        /// </summary>
        private const string EmptyPanelId = "00000000-0000-0000-0000-000000000000";

        private readonly INavigationService _navigationService;
        private readonly IVisionExchangeService _veService;
        private readonly IScreenMirroringService _mirroringService;
        private readonly IEnvironment _environment;
        private readonly IImageGalleryService _imageGalleryService;
        private readonly IConfigurationService _configurationService;
        private readonly IDialogService _dialogService;
        private readonly IResourceService _resourceService;
        private readonly IPlatformService _platformService;
        private readonly ILogger _logger;
        private readonly int DELAY_TIME = 500;

        public ReactiveProperty<bool> IsMirroring { get; set; } = new ReactiveProperty<bool>();

        /// <summary>
        /// DistinctUntilChanged suppresses notifications when the same value is assigned again.
        /// RaiseLatestValueOnSubscribe gives each new subscriber the current value straight away.
        /// </summary>
        public ReactiveProperty<bool> IsPrimarySelected { get; set; } =
            new ReactiveProperty<bool>(true, ReactivePropertyMode.DistinctUntilChanged | ReactivePropertyMode.RaiseLatestValueOnSubscribe);

        public AsyncReactiveCommand SignOutCommand { get; } = new AsyncReactiveCommand();

        public PanelInfo _mainScreen { get; set; } = new PanelInfo();

        public PanelInfo _subScreen { get; set; } = new PanelInfo();

        public ReactiveCommand ShowInMainViewCommand { get; } = new ReactiveCommand();

        public ReactiveCommand ShowInFullScreenCommand { get; } = new ReactiveCommand();

        public ReactiveCommand OpenFolderCommand { get; } = new ReactiveCommand();

        public ReactiveCommand SelectScreenCommand { get; } = new ReactiveCommand();

        public MirroringPageViewModel(
            IConfigurationService configurationService,
            INavigationService navigationService,
            IVisionExchangeService veRestService,
            IEnvironment environment,
            IScreenMirroringService mirroringService,
            IImageGalleryService imageGalleryService,
            IDialogService dialogService,
            IResourceService resourceService,
            IPlatformService platformService,
            ILogger logger)
        {
            _navigationService = navigationService;
            _veService = veRestService;
            _mirroringService = mirroringService;
            _environment = environment;
            _imageGalleryService = imageGalleryService;
            _configurationService = configurationService;
            _dialogService = dialogService;
            _resourceService = resourceService;
            _platformService = platformService;
            _logger = logger;

            // Each change of IsMirroring runs start or stop. Values written back by
            // OnMirroringStateChanged also land here, so both handlers bail out when the service
            // is already in the matching state.
            IsMirroring.Subscribe(async mirroring =>
            {
                if (mirroring)
                {
                    await OnStartMirroring();
                }
                else
                {
                    await OnStopMirroring();
                }
            });

            SelectScreenCommand.Subscribe(e =>
            {
                // The command parameter is cast to string, and only "Primary" selects the main
                // panel. Any other string, or null, selects the sub panel.
                IsPrimarySelected.Value = (string)e == "Primary";
            });

            SignOutCommand.Subscribe(async _ =>
            {
                // OnSignOut only shows the dialog and returns. AsyncReactiveCommand stays
                // non-executable until this delegate finishes, so the delay keeps sign-out
                // unavailable for DELAY_TIME (500) ms.
                OnSignOut();
                await Task.Delay(DELAY_TIME);
            });

            ShowInMainViewCommand.Subscribe(async _ =>
            {
                // The current selection picks the key. ResolvePanelId maps MainScreenKey to
                // _mainScreen and anything else to _subScreen.
                await ShowInMainView(IsPrimarySelected.Value ? MainScreenKey : SubScreenKey);
            });

            ShowInFullScreenCommand.Subscribe(async _ =>
            {
                await ShowInFullScreen(IsPrimarySelected.Value ? MainScreenKey : SubScreenKey);
            });

            OpenFolderCommand.Subscribe(OnOpenPicturesFolder);

            // Bridges the service's plain EventHandler event into an observable, so every state
            // change re-reads State in OnMirroringStateChanged.
            Observable.FromEventPattern(
                    (EventHandler h) => _mirroringService.StateChanged += h,
                    (EventHandler h) => _mirroringService.StateChanged -= h)
                .Subscribe(async (EventPattern<object> _) => await OnMirroringStateChanged());

            // Any value pushed by either panel's IsExist resets the selection to the primary
            // panel, whatever that value is.
            _mainScreen.IsExist.Subscribe(e => IsPrimarySelected.Value = true);
            _subScreen.IsExist.Subscribe(e => IsPrimarySelected.Value = true);
        }

        public void NavigateTo(object param)
        {
        }

        public void NavigateFrom()
        {
        }

        /// <summary>
        /// Mirrors service state into the view model. Only Started and Stopped are handled; other
        /// states leave everything unchanged.
        /// </summary>
        private async Task OnMirroringStateChanged()
        {
            if (_mirroringService.State == ScreenMirroringServiceState.Started)
            {
                IsMirroring.Value = true;
                // The panel list is only fetched for users with Control permission; others mirror
                // without panel info.
                if (_veService.Permissions.Contains(UserPermission.Control))
                {
                    Meeting meeting = await UpdatePanelList();
                    // State is checked again because it may have changed while the meeting list
                    // was awaited. A null meeting (no meetings returned) does not trigger a stop.
                    if (meeting != null && meeting.PanelList.Count == 0
                        && _mirroringService.State == ScreenMirroringServiceState.Started)
                    {
                        _logger.Warning("Stop the mirroring because there are no panel");
                        await _mirroringService.StopTaskAsync();
                    }
                }
            }
            else if (_mirroringService.State == ScreenMirroringServiceState.Stopped)
            {
                // Clearing both IsExist flags also fires their subscriptions, which reset
                // IsPrimarySelected to true.
                IsMirroring.Value = false;
                _mainScreen.IsExist.Value = false;
                _subScreen.IsExist.Value = false;
            }
        }

        /// <summary>
        /// Does nothing unless connected and fully stopped, which also absorbs the IsMirroring echo
        /// raised once the service reports Started; not connected, the switch goes back off.
        /// </summary>
        private async Task OnStartMirroring()
        {
            if (!_veService.IsConnected || _mirroringService.State != ScreenMirroringServiceState.Stopped)
            {
                if (!_veService.IsConnected)
                {
                    IsMirroring.Value = false;
                }
                return;
            }

            // Combines platform name, configured device name and the current connection's address,
            // port and token.
            var setting = new MirroringServiceSetting
            {
                DeviceType = _platformService.PlatformName,
                DeviceName = _configurationService.Get<string>("DeviceName"),
                IPAddress = _veService.IPAddress,
                Port = _veService.Port,
                AccessToken = _veService.AccessToken
            };
            bool? enableHardwareCodec = _configurationService.Get<bool?>("EnableHardwareCodec");
            // A missing setting counts as hardware enabled. For example, null gives ForceSwCodec
            // false, false gives true, and true gives false.
            setting.ForceSwCodec = !(enableHardwareCodec ?? true);

            ScreenMirroringResult result = await _mirroringService.StartTaskAsync(setting);
            // The connection dropped while the start was awaited, so the session that just
            // succeeded is stopped at once.
            if (!_veService.IsConnected && result == ScreenMirroringResult.Success)
            {
                await _mirroringService.StopTaskAsync();
                return;
            }

            // Only Error shows a dialog; other non-success results end silently.
            if (result == ScreenMirroringResult.Error)
            {
                _logger.Error("Start mirroring is failed");
                _dialogService.ShowMessage(
                    _resourceService.GetString("LabelError"),
                    _resourceService.GetString("TextMirrorConnectFail"),
                    "OK");
            }
        }

        private async Task<string> ResolvePanelId(string screen)
        {
            string id = screen.Equals(MainScreenKey) ? _mainScreen.Id.Value : _subScreen.Id.Value;
            // If the refresh still finds no panel for this key, the empty id is returned and
            // passed on unchanged.
            if (id.Equals(EmptyPanelId))
            {
                await UpdatePanelList();
                id = screen.Equals(MainScreenKey) ? _mainScreen.Id.Value : _subScreen.Id.Value;
            }
            return id;
        }

        private async Task ShowInMainView(string screen)
        {
            string id = await ResolvePanelId(screen);
            // Differs from ShowInFullScreen only in the final argument, false here and true there.
            await _veService.ShowContentOnPanel(_mirroringService.GetServiceId(), _mirroringService.GetSessionId(), id, false);
        }

        private async Task ShowInFullScreen(string screen)
        {
            string id = await ResolvePanelId(screen);
            await _veService.ShowContentOnPanel(_mirroringService.GetServiceId(), _mirroringService.GetSessionId(), id, true);
        }

        private async Task<Meeting> UpdatePanelList()
        {
            List<Meeting> meetings = await _veService.GetMeetingList();
            // With no usable first meeting, both panels are marked absent and null is returned.
            // OnMirroringStateChanged treats that null as no reason to stop.
            if (meetings == null || meetings.Count == 0 || meetings[0] == null)
            {
                _mainScreen.IsExist.Value = false;
                _subScreen.IsExist.Value = false;
                return null;
            }

            Meeting meeting = meetings[0];
            // Only the first two entries of the first meeting are examined, and null entries still
            // count toward the two. For example, [null, A(ScreenId 1), B(ScreenId 0)] updates only
            // _subScreen from A.
            for (int index = 0; index < 2 && index < meeting.PanelList.Count; index++)
            {
                var panel = meeting.PanelList[index];
                if (panel == null)
                {
                    continue;
                }

                // ScreenId 0 maps to the main panel and every other ScreenId to the sub panel, so
                // a later panel with the same mapping overwrites an earlier one.
                PanelInfo target = panel.ScreenId == 0 ? _mainScreen : _subScreen;
                target.Id.Value = panel.Id;
                // A panel is only flagged as present while mirroring is on, so refreshes made
                // while stopped leave it absent.
                target.IsExist.Value = IsMirroring.Value;
            }

            return meeting;
        }

        private async Task OnStopMirroring()
        {
            // Any state other than Started is left alone, which absorbs the false written back
            // after a stop.
            if (_mirroringService.State == ScreenMirroringServiceState.Started)
            {
                await _mirroringService.StopTaskAsync();
            }
        }

        private void OnSignOut()
        {
            _dialogService.ShowMessage(
                _resourceService.GetString("LabelLogout"),
                _resourceService.GetString("LabelConfirmLogout"),
                _resourceService.GetString("LabelLogout"),
                _resourceService.GetString("ButtonCancel"),
                result =>
                {
                    // The handler acts only on confirmation. It closes the connection, starts
                    // stopping mirroring without awaiting it, and navigates to SignInPage.
                    if (result)
                    {
                        _veService.Close(null);
                        _mirroringService.StopTaskAsync();
                        _navigationService.NavigateAsync("SignInPage", true, null);
                    }
                });
        }

        private void OnOpenPicturesFolder()
        {
            _imageGalleryService.ShowImageGallery();
        }
    }
}
