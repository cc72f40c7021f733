/*
 * Drives the sign-in page. It validates the typed address, resolves a room name through discovery,
 * connects to the room's REST service by passcode or user token, checks the mirroring protocol
 * version, records login history and opens the menu. NavigateTo is the entry point and accepts
 * three kinds of parameter: an address string, a dictionary of login parameters that starts
 * sign-in at once, or true for automatic login from the stored last address and passcode. When a
 * connection fails while the network is up, OnSignIn retries once on the other port, switching
 * between 19443 and 443 through recursion and two shared flags. Configuration subscriptions keep
 * the mode flags current.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Reactive.Bindings;
using VisionExchangeApp.Models.Services.Discover;
using VisionExchangeApp.Models.Services.Mirroring;
using VisionExchangeApp.Models.Services.Platform;
using VisionExchangeApp.Services;
using VisionExchangeApp.Services.Configuration;
using VisionExchangeApp.Services.Network;
using VisionExchangeApp.Services.VisionExchangeAPI;
using VisionExchangeApp.Services.VisionExchangeAPI.Data;
using Serilog;

namespace VisionExchangeApp.ViewModels
{
	/// <summary>
	/// Outcome shown on the page: InvalidPasscode drives the passcode error label, and every other
	/// value except NoError drives the general error label.
	/// </summary>
	public enum SignInErrorState
	{
		NoError,
		NoInterNetAccess,
		InvalidIPAddress,
		InvalidPasscode,
		InvalidUserToken,
		NotFindAllRooms,
		InvalidRoomNameLength,
		InvalidIPAddressInDomainMode
	}

	public class SignInPageViewModel : INavigationAware
	{
		private readonly IScreenMirroringService _mirroringService;
		private readonly INavigationService _navigationService;
		private readonly IVisionExchangeService _veRestService;
		private readonly INetworkService _networkService;
		private readonly IConfigurationService _configurationService;
		private readonly IDialogService _dialogService;
		private readonly IResourceService _resourceService;
		private readonly IImageGalleryService _imageGalleryService;
		private readonly IPlatformService _platformService;
		private readonly IDiscoverService _discoverService;
		private readonly ILogger _logger;
		/// <summary>
		/// These flags record which ports have failed in the current sign-in attempt; the general
		/// catch in OnSignIn reads them to decide whether to retry on the other port.
		/// </summary>
		private bool tried443 = false;
		private bool tried19443 = false;
		private const uint DEFAULT_SSL_PORT = 443;
		private const uint REST_SSL_PORT = 19443;
		/// <summary>
		/// Milliseconds each navigation command waits after navigating. Setting and history share
		/// ShareSource with sign-in, so all three stay disabled through the wait, which blocks
		/// double taps.
		/// </summary>
		private readonly int DELAY_TIME = 500;
		/// <summary>
		/// Longest room name accepted outside domain mode; longer input fails with
		/// InvalidRoomNameLength.
		/// </summary>
		private readonly int ROOM_NAME_MAX_LENGTH = 60;
		/// <summary>
		/// Set by an automatic-login entry, passed to the menu page on success, and cleared in
		/// OnSignIn's finally block.
		/// </summary>
		private bool IsAutoLogin = false;
		/// <summary>
		/// IP address of the discovered device whose name matched the input; FindRoomNameIP fills
		/// it.
		/// </summary>
		private string RoomIP = string.Empty;

		public SignInPageViewModel(
			IScreenMirroringService mirroringService,
			INavigationService navigationService,
			IVisionExchangeService veRestService,
			INetworkService networkService,
			IDialogService dialogService,
			IResourceService resourceService,
			IConfigurationService configurationService,
			IImageGalleryService imageGalleryService,
			IPlatformService platformService,
			IDiscoverService discoverService,
			ILogger logger)
		{
			_mirroringService = mirroringService;
			_navigationService = navigationService;
			_veRestService = veRestService;
			_networkService = networkService;
			_dialogService = dialogService;
			_configurationService = configurationService;
			_resourceService = resourceService;
			_imageGalleryService = imageGalleryService;
			_platformService = platformService;
			_discoverService = discoverService;
			_logger = logger;

			OpenFolderCommand.Subscribe(OnOpenPicturesFolder);

			// Sign-in, Setting and SelectHistory are built from ShareSource, so while any of them
			// runs, all three are disabled. The loading dialog covers the whole sign-in, including
			// any port retry.
			SignInCommand = ShareSource.ToAsyncReactiveCommand();
			SignInCommand.Subscribe(async _ =>
			{
				using (_dialogService.ShowLoading(""))
				{
					await OnSignIn();
				}
			});

			SettingCommand = ShareSource.ToAsyncReactiveCommand();

			SettingCommand.Subscribe(async (_) =>
			{
				OnSetting();
				await Task.Delay(DELAY_TIME);
			});

			SelectHistoryCommand = ShareSource.ToAsyncReactiveCommand();
			SelectHistoryCommand.Subscribe(async (_) =>
			{
				OnSelectedHistory();
				await Task.Delay(DELAY_TIME);
			});

            // Built on its own rather than from ShareSource, so while it runs it blocks only
            // repeat taps of itself.
            SelectAutoResearchCommand = new AsyncReactiveCommand();
            SelectAutoResearchCommand.Subscribe(async (_) =>
            {
                OnSelectAutoResearch();
                await Task.Delay(DELAY_TIME);
            });

            // When token authentication is on, passcode entry is off; the subscription keeps the
            // flag in step with later configuration changes.
            IsPasscodeAuthentication.Value = !_configurationService.Get<bool>("EnableUserTokenAuthentication");
			_configurationService.Subscribe<bool>("EnableUserTokenAuthentication", (bool e) =>
			{
				IsPasscodeAuthentication.Value = !e;
			});

			// Domain login mode turns auto search off, both now and whenever the setting changes.
			IsDomainLoginMode.Value = _configurationService.Get<bool>("EnableDomainLogin");
			IsEnableAutoSearch.Value = !_configurationService.Get<bool>("EnableDomainLogin");
			_configurationService.Subscribe<bool>("EnableDomainLogin", (bool e) =>
			{
				IsDomainLoginMode.Value = e;
				IsEnableAutoSearch.Value = !e;
			});

			// Only NoError clears both labels. A general error leaves an already visible passcode
			// label showing, but OnSignIn resets to NoError at the start of every attempt.
			ErrorState.Subscribe(state =>
			{
				if (state == SignInErrorState.NoError)
				{
					errorLabelVisible.Value = false;
					passCodeErrorLabelVisible.Value = false;
				}
				else if (state == SignInErrorState.InvalidPasscode)
				{
					passCodeErrorLabelVisible.Value = true;
				}
				else
				{
					errorLabelVisible.Value = true;
				}
			});
		}

		public ReactiveCommand OpenFolderCommand { get; } = new ReactiveCommand();
		public AsyncReactiveCommand SettingCommand { get; }
		public AsyncReactiveCommand SelectHistoryCommand { get; }
		public AsyncReactiveCommand SelectAutoResearchCommand { get; }
		public AsyncReactiveCommand SignInCommand { get; }

		/// <summary>
		/// Shared can-execute source for the three commands built from it; the library sets it
		/// false while one of them executes.
		/// </summary>
		private ReactiveProperty<bool> ShareSource { get; } = new ReactiveProperty<bool>(true);

		public ReactiveProperty<string> IPAddress { get; } = new ReactiveProperty<string>(string.Empty);
		public ReactiveProperty<string> Passcode { get; } = new ReactiveProperty<string>(string.Empty);
		public ReactiveProperty<SignInErrorState> ErrorState { get; } = new ReactiveProperty<SignInErrorState>(SignInErrorState.NoError);
		public ReactiveProperty<bool> IsPasscodeAuthentication { get; } = new ReactiveProperty<bool>();
		public ReactiveProperty<bool> errorLabelVisible { get; } = new ReactiveProperty<bool>(false);
		public ReactiveProperty<bool> passCodeErrorLabelVisible { get; } = new ReactiveProperty<bool>(false);
		public ReactiveProperty<bool> IsDomainLoginMode { get; } = new ReactiveProperty<bool>();
		public ReactiveProperty<bool> IsEnableAutoSearch { get; } = new ReactiveProperty<bool>();
		public ReactiveProperty<bool> IsEnabledLogin { get; } = new ReactiveProperty<bool>(true);
		public ReactiveProperty<bool> IsPageVisible { get; } = new ReactiveProperty<bool>(true);

		/// <summary>
		/// Clears page history and the web view cache, then branches on the kind of parameter. A
		/// string, a complete login dictionary and true are each handled below.
		/// </summary>
		public void NavigateTo(object param)
		{
			_navigationService.DeleteAllPageInstances();
			_platformService.ClearWebViewCache();

			_networkService.SetIsPublicKey(false);
			IsPageVisible.Value = true;
			// A string only fills the address field; no sign-in starts.
			if (param != null && param is string)
			{
				IPAddress.Value = param as string;
			}
			else if (param as Dictionary<string, string> != null)
			{
				var signInParam = param as Dictionary<string, string>;
				if (signInParam.TryGetValue("loginType", out string loginType)
					&& signInParam.TryGetValue("loginTarget", out string loginTarget)
					&& signInParam.TryGetValue("loginCredential", out string loginCredential))
				{
					signInParam.Remove("loginType");
					signInParam.Remove("loginTarget");
					signInParam.Remove("loginCredential");

					IPAddress.Value = loginTarget;

					// Task.Run lets NavigateTo return before this sign-in finishes. It calls
					// OnSignIn directly rather than through the command, so ShareSource does not
					// disable the buttons during it.
					Task.Run(async () =>
					{
						using (_dialogService.ShowLoading(_resourceService.GetString("LabelLoading")))
						{
							await OnSignIn(new SignInPageParam()
							{
								Type = loginType,
								Target = loginTarget,
								Credential = loginCredential,
								Payload = signInParam
							});
						}
					});
				}
			}
			else if (param != null && (bool)param)
			{
				IsAutoLogin = true;
				// Takes the first entry of the stored dictionary, which NavigateFrom writes as a
				// single address-to-passcode pair.
				var loginParam = _navigationService.GetLastLoginParam();
				IPAddress.Value = loginParam.Keys.FirstOrDefault();
				Passcode.Value = loginParam.Values.FirstOrDefault();
				_logger.Information($"LastLoginInfo: {IPAddress.Value}");
				_logger.Information($"start AutoLogin");
				// The page stays hidden during automatic login; OnSignIn shows it again on
				// failure.
				IsPageVisible.Value = false;
				// Goes through the command, so the loading dialog and the shared disable apply
				// just as for a tap.
				SignInCommand.Execute();
			}
		}

		/// <summary>
		/// Saves the address and passcode for the next automatic login; if the address is empty,
		/// the previously stored entry is kept.
		/// </summary>
		public void NavigateFrom()
		{
			_logger.Information($"SignInPage NavigateFrom : {IPAddress.Value}");
			if (!string.IsNullOrEmpty(IPAddress.Value))
			{
				var lastLoginParam = new Dictionary<string, string>();
				lastLoginParam.Add(IPAddress.Value, Passcode.Value);
				_navigationService.SetLastLoginParam(lastLoginParam);
			}
		}

		/// <summary>
		/// Returns true after a successful connection and navigation. Failures return false with
		/// ErrorState set, except a protocol mismatch, which shows a dialog instead. IsEnabledLogin
		/// is cleared on entry and set again in finally, on every exit path.
		/// </summary>
		private async Task<bool> OnSignIn(SignInPageParam param = null)
		{
			// Domain mode always starts on port 443; otherwise the port left by the previous
			// attempt is used.
			if (IsDomainLoginMode.Value)
			{
				_veRestService.Port = DEFAULT_SSL_PORT;
			}
			// Through the ErrorState subscription, this hides both error labels before the new
			// attempt.
			ErrorState.Value = SignInErrorState.NoError;
			try
			{
				if (IsEnabledLogin.Value)
				{
					// The port retries below must set this back to true before they call OnSignIn
					// again.
					IsEnabledLogin.Value = false;
					IsEnableAutoSearch.Value = false;

					List<UserPermission> userPermission = null;
					// The address actually used for the connection; it becomes the discovered IP
					// when the input is a room name.
					string currentInputIPAreaValue = IPAddress.Value;
					if (string.IsNullOrEmpty(IPAddress.Value))
					{
						ErrorState.Value = SignInErrorState.InvalidIPAddress;
						return false;
					}
					else if (IPAddress.Value.Length > ROOM_NAME_MAX_LENGTH && !IsDomainLoginMode.Value)
					{
						ErrorState.Value = SignInErrorState.InvalidRoomNameLength;
						return false;
					}
					else if (!CheckIPAddressFormat(IPAddress.Value) && !IsDomainLoginMode.Value)
					{
						var result = await FindRoomNameIP();
						if (result)
						{
							currentInputIPAreaValue = RoomIP;
						}
						else
						{
							return false;
						}
					}
					else if(CheckIPAddressFormat(IPAddress.Value) && IsDomainLoginMode.Value)
					{
						throw new Exception();
					}

					string deviceName = string.IsNullOrEmpty(_configurationService.Get<string>("DeviceName"))
						? "unknown" : _configurationService.Get<string>("DeviceName");

					var info = new VisionExchangeServiceConnectionInfo { IpAddress = currentInputIPAreaValue, Passcode = string.Empty, UserToken = string.Empty, Name = deviceName, ClientVersion = _platformService.AppVersion, ClientType = _platformService.PlatformName + " " + _platformService.SystemVersion, Id = _configurationService.Get<string>("ApplicationId") };

					// Parameters passed to NavigateTo override the page's authentication mode. A
					// type other than passcode or usertoken connects nothing and leaves
					// userPermission null, so neither permission check below runs.
					if (param != null)
					{
						if (param.Type.Equals("passcode"))
						{
							info.Passcode = param.Credential;
							info.Payload = param.Payload;
							userPermission = await _veRestService.Connect(info);
						}

						if (param.Type.Equals("usertoken"))
						{
							var userToken = param.Credential;
							if (string.IsNullOrEmpty(userToken))
							{
								ErrorState.Value = SignInErrorState.InvalidUserToken;
								return false;
							}
							info.UserToken = userToken;
							info.Payload = param.Payload;
							userPermission = await _veRestService.ConnectWithUserToken(info);
						}
					}
					else if (IsPasscodeAuthentication.Value)
					{
						info.Passcode = Passcode.Value;
						userPermission = await _veRestService.Connect(info);
					}
					else
					{
						// Token mode reads the token from configuration, not from the page.
						var userToken = _configurationService.Get<string>("UserToken");
						if (string.IsNullOrEmpty(userToken))
						{
							ErrorState.Value = SignInErrorState.InvalidUserToken;
							return false;
						}
						info.UserToken = userToken;
						userPermission = await _veRestService.ConnectWithUserToken(info);
					}

					// This check runs only with mirroring permission. If the server's protocol
					// version is newer than the local mirroring service's, the connection is
					// closed and a mismatch dialog is shown. For example, server 2.1 against local
					// 2.0 fails, while server 2.0 against local 2.1 proceeds.
					if (userPermission != null && userPermission.Contains(UserPermission.Mirroring))
					{
						var mirroringServiceStatus = await _veRestService.GetMirroringServiceStatus();
						if (mirroringServiceStatus != null && Version.Parse(mirroringServiceStatus.ProtocolVersion) > Version.Parse(_mirroringService.ProtocolVersion))
						{
							await _veRestService.Close(null);
							_dialogService.ShowMessage("", _resourceService.GetString("TextBlockProtocolVersionMismatch"), _resourceService.GetString("LabelClose"));
							return false;
						}
					}

					string systemDeviceName = "";
					// The device name comes from system info only with control permission;
					// otherwise the history entry stores an empty name.
					if (userPermission != null && userPermission.Contains(UserPermission.Control))
					{
						var systemInfo = await _veRestService.GetSystemInfo();
						systemDeviceName = systemInfo?.DeviceName;
					}
					// History gets the address actually used, which is the resolved IP for a room
					// name. Configuration gets the service's own IPAddress and the typed passcode,
					// even in token mode.
					AddLoginHistory(new LoginData() { IPAddress = currentInputIPAreaValue, DeviceName = systemDeviceName });
					_configurationService.Set<List<UserPermission>>("UserPermission", userPermission);
					_configurationService.Set<string>("IPAddress", _veRestService.IPAddress);
					_configurationService.Set<string>("Passcode", Passcode.Value);

					// The port-fallback flags are cleared only after success, a refused passcode or
					// token, or after both ports have failed.
					tried19443 = false;
					tried443 = false;

					// Passes the automatic-login flag to the menu page as its parameter.
					_navigationService.NavigateAsync("MenuPage", true, IsAutoLogin);
				}
			}
			catch (UnauthorizedAccessException e)
			{
				if (IsPasscodeAuthentication.Value)
				{
					ErrorState.Value = SignInErrorState.InvalidPasscode;
				}
				else
				{
					ErrorState.Value = SignInErrorState.InvalidUserToken;
				}
				tried19443 = false;
				tried443 = false;
				IsPageVisible.Value = true;

				return false;
			}
			catch (Exception)
			{
				if (_networkService.GetIsNetworkAvailable())
				{
                    if (IsDomainLoginMode.Value)
                    {
                        ErrorState.Value = SignInErrorState.InvalidIPAddressInDomainMode;
                    }
                    else
                    {
                        if (_veRestService.Port == REST_SSL_PORT)
                        {
                            tried19443 = true;
                            if (!tried443)
                            {
                                _veRestService.Port = DEFAULT_SSL_PORT;
                                // Re-enabled because the recursive call does nothing while
                                // IsEnabledLogin is false. If the retry fails, it has already set
                                // ErrorState, and this level returns false without changing it.
                                IsEnabledLogin.Value = true;
                                if (await OnSignIn(param))
                                {
                                    return true;
                                }
                            }
                            else
                            {
                                ErrorState.Value = SignInErrorState.InvalidIPAddress;
                                tried19443 = false;
                                tried443 = false;
                            }
                        }
                        else
                        {
                            tried443 = true;
                            _veRestService.Port = REST_SSL_PORT;
                            if (!tried19443)
                            {
                                IsEnabledLogin.Value = true;
                                if (await OnSignIn(param))
                                {
                                    return true;
                                }
                            }
                            else
                            {
                                ErrorState.Value = SignInErrorState.InvalidIPAddress;
                                tried19443 = false;
                                tried443 = false;
                            }
                        }
                    }
				}
				else
				{
					ErrorState.Value = SignInErrorState.NoInterNetAccess;
				}
                // Shown again so that a page hidden for automatic login or a modal reappears with
                // its error.
                IsPageVisible.Value = true;
				return false;
			}
			finally
			{
				IsEnableAutoSearch.Value = !_configurationService.Get<bool>("EnableDomainLogin");
				IsEnabledLogin.Value = true;
				IsAutoLogin = false;
			}

			return true;
		}

		private void OnSetting()
		{
			_navigationService.NavigateAsync("SettingPage", false);
		}

		private void OnOpenPicturesFolder()
		{
			_imageGalleryService.ShowImageGallery();
		}

		private void OnSelectedHistory()
		{
			_navigationService.PushModalPage("IPAddressHistoryPage");
			// The page is hidden while the modal is up; NavigateTo shows it again.
			IsPageVisible.Value = false;
		}

        private void OnSelectAutoResearch()
        {
            _navigationService.PushModalPage("AutoResearchPage");
			IsPageVisible.Value = false;
        }

        /// <summary>
        /// Keeps at most ten entries, one per address, with the newest last. An existing entry for
        /// the same address is removed before the new one is appended, and any overflow drops the
        /// oldest entries from the front. Example: ten stored entries plus a new address makes
        /// eleven, so RemoveRange(0, 1) drops the first.
        /// </summary>
        private void AddLoginHistory(LoginData loginData)
		{
			loginData.DateTime = DateTime.UtcNow;
			var historyConfig = _configurationService.Get<List<LoginData>>("LoginHistory");
			if (historyConfig == null)
			{
				historyConfig = new List<LoginData>();
			}
			else
			{
				historyConfig.Remove(historyConfig.FirstOrDefault(e => e.IPAddress == loginData.IPAddress));
			}
			historyConfig.Add(loginData);
			if (historyConfig.Count() > 10)
			{
				historyConfig.RemoveRange(0, historyConfig.Count() - 10);
			}
			_configurationService.Set("LoginHistory", historyConfig);
		}

		/// <summary>
		/// Runs discovery under a loading dialog, then compares the typed text with discovered
		/// device names by exact string equality. The first match's IP is stored in RoomIP.
		/// </summary>
		private async Task<bool> FindRoomNameIP()
		{
			using (_dialogService.ShowLoading(""))
			{
				await _discoverService.StartDiscoverTaskAsync();
			}

			// Checked after discovery, so a run without network reports NoInterNetAccess rather
			// than NotFindAllRooms.
			if (!_networkService.GetIsNetworkAvailable())
			{
				ErrorState.Value = SignInErrorState.NoInterNetAccess;
				return false;
			}

			// An empty result gives NotFindAllRooms; a non-empty result without a matching name
			// gives InvalidIPAddress.
			if (!_discoverService.DeviceList.Any())
			{
				ErrorState.Value = SignInErrorState.NotFindAllRooms;
				return false;
			}

			var targetDevice = _discoverService.DeviceList.Where(r => r.DeviceName == IPAddress.Value).FirstOrDefault();

			if (targetDevice != null)
			{
				RoomIP = targetDevice.IPAddress;
			}
			else
			{
				ErrorState.Value = SignInErrorState.InvalidIPAddress;
				return false;
			}

			return true;
		}

		private bool CheckIPAddressFormat(string ipAddress)
		{
			var result = false;
			if (string.IsNullOrEmpty(ipAddress))
			{
				result = true;
			}
			else
			{
				if (System.Net.IPAddress.TryParse(ipAddress, out _))
				{
					string[] split = ipAddress.Split('.');
					if (split.Length == 4)
					{
						result = true;
					}
				}
			}
			return result;
		}
	}
}
