/*
 * Connects to a Vision Exchange device over HTTPS REST calls and a SignalR hub, and keeps a
 * connection state (Closed, Connecting, Connected, Closing) that is read and changed only under a
 * lock. Connect and ConnectWithUserToken sign in with POST users, fetch system info when the user
 * has Control permission, then open the hub and subscribe to NotifySystemStateChange. Close, the
 * hub's Closed and Error events, a non-Meeting system state and HandleNetworkDisconnect each leave
 * Connected through DisposeConnection and then raise Closed. The other REST calls reuse the stored
 * URL and access token, so they depend on an earlier successful connect.
 */
using Microsoft.AspNet.SignalR.Client;
using Serilog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using VisionExchangeApp.Infrastructures.FileSystem;
using VisionExchangeApp.Models.Infrastructures.FileSystem;
using VisionExchangeApp.Models.Services.VisionExchangeAPI.Data;
using VisionExchangeApp.Services.VisionExchangeAPI.Data;

namespace VisionExchangeApp.Services.VisionExchangeAPI
{
    /// <summary>
    /// Vision Exchange R2 APIの機能実装クラス
    /// </summary>
    public class VisionExchangeService : IVisionExchangeService
    {
        #region private fields

        private readonly ILogger _logger;
        private readonly IFileSystem _fileSystem;
        private readonly IVisionExchangeHttpClient _httpClient;

        /// <summary>
        /// Target folder for DownloadSnapshotList. It starts as the file system's download folder,
        /// and InitializeDownloadFolder replaces it.
        /// </summary>
        private IFolder _downloadFolder;
        /// <summary>
        /// The connect methods create the hub connection, proxy and subscription, and
        /// DisposeConnection releases them. A non-null _notifySystemStateChange tells the connect
        /// catch blocks that the hub was already wired.
        /// </summary>
        private HubConnection _connection;
        private IHubProxy _proxy;
        private IDisposable _notifySystemStateChange;
        private string _visionExchangeServiceUrl;
        /// <summary>
        /// Ten seconds. CreateRequest passes it as 10000 ms, and DownloadSnapshotList uses it as
        /// the HttpClient timeout.
        /// </summary>
        private readonly TimeSpan _restClientTimeout = TimeSpan.FromSeconds(10);

        /// <summary>
        /// Guards only _state. Every transition is a check and set inside one lock, so two racing
        /// callers cannot both leave the same state.
        /// </summary>
        private object _stateLockObject = new object();
        private VisionExchangeServiceState _state = VisionExchangeServiceState.Closed;

        #endregion

        #region Constructor

        public VisionExchangeService(ILogger logger, IFileSystem fileSystem, IVisionExchangeHttpClient httpClient)
        {
            _logger = logger;
            _fileSystem = fileSystem;
            _httpClient = httpClient;
            _downloadFolder = _fileSystem.GetDownloadFolder();
        }

        #endregion

        #region public events

        public event EventHandler Connected;
        public event EventHandler Closed;
        public event EventHandler<VisionExchangeServiceSystemStateChangedEventArg> SystemStateChanged;

        #endregion

        #region public Properties

        public string IPAddress { get; private set; }

        /// <summary>
        /// Set to the same value as IPAddress. The teardown paths clear IPAddress but never assign
        /// Domain.
        /// </summary>
        public string Domain { get; private set; }

        /// <summary>
        /// Read when a connect builds both the REST and the SignalR URLs, so a new port takes
        /// effect only on the next Connect.
        /// </summary>
        public uint Port { get; set; } = 19443;

        public string AccessToken { get; private set; }

        public bool IsConnected { get; private set; }

        public List<UserPermission> Permissions { get; private set; }

        public SystemInfo SystemInfo { get; private set; }

        #endregion

        #region public methods

        /// <summary>
        /// Returns null without doing anything unless the state is Closed. Otherwise it returns the
        /// granted permissions, or rethrows after resetting everything to Closed.
        /// </summary>
        public async Task<List<UserPermission>> Connect(VisionExchangeServiceConnectionInfo info)
        {
            // Connecting is claimed inside the lock, so a second concurrent Connect sees a state
            // other than Closed and returns null.
            lock (_stateLockObject)
            {
                if (_state != VisionExchangeServiceState.Closed)
                {
                    _logger.Debug($"Invalid state {_state}");
                    return null;
                }
                _state = VisionExchangeServiceState.Connecting;
            }

            _logger.Debug($"Start connecting");

            try
            {
                var url = $"https://{info.IpAddress}:{Port}/api/v1/rest";
                var accessToken = string.Empty;
                var permissions = new List<UserPermission>();

                // With the status check bypassed an error status does not throw. A rejected
                // passcode shows up only as a missing AccessToken in the body.
                var res = await CreateRequest(url, "users", MMethod.POST)
                    .AddJsonBody(new User()
                    {
                        Name = info.Name,
                        Type = AuthType.Passcode,
                        Credential = info.Passcode,
                        ClientVersion = info.ClientVersion,
                        ClientType = info.ClientType,
                        Id = info.Id,
                        Payload = info.Payload
                    })
                    .Execute<User>(_httpClient);
                if (string.IsNullOrEmpty(res.AccessToken))
                {
                    // Thrown so the catch below resets the properties and returns the state to
                    // Closed.
                    throw new UnauthorizedAccessException();
                }
                accessToken = res.AccessToken;
                permissions = res.UserPermissions;

                // Without Control permission, SystemInfo stays an empty object and the system
                // resource is not requested.
                var systemInfo = new SystemInfo();
                if (permissions.Contains(UserPermission.Control))
                {
                    systemInfo = await CreateRequest(url, "system", MMethod.GET)
                        .SetAccessToken(accessToken)
                        .Execute<SystemInfo>(_httpClient);
                }

                _connection = new HubConnection($"https://{info.IpAddress}:{Port}/api/v1/signalr");
                // The bearer token must be in the headers before Start, because the hub uses it to
                // authorize the connection.
                _connection.Headers.Add("Authorization", $"Bearer {accessToken}");
                // The handlers are attached before Start. Until the state becomes Connected, each
                // handler's state check makes it return early.
                _connection.Closed += OnConnectionClosed;
                _connection.Error += OnConnectionError;
                _connection.ConnectionSlow += OnConnectionSlow;
                _connection.Reconnected += OnReconnected;
                _connection.Reconnecting += OnReconnecting;

                _proxy = _connection.CreateHubProxy("VisionPresenterEventsHub");
                // The returned subscription is kept so DisposeConnection can remove the hub method
                // handler.
                _notifySystemStateChange = _proxy.On<Data.SystemState>("NotifySystemStateChange", OnSystemStateChanged);

                await _connection.Start();
                // A Start that completes without reaching Connected is treated like a rejected
                // login and goes through the same cleanup.
                if (_connection.State != Microsoft.AspNet.SignalR.Client.ConnectionState.Connected)
                {
                    _logger.Error($"Failed to start SignalR conection");
                    throw new UnauthorizedAccessException();
                }

                _logger.Debug($"Finish connecting");

                // Public properties are set only after the hub is up, so a failure earlier in the
                // method leaves no partial connection data behind.
                IPAddress = info.IpAddress;
                Domain = info.IpAddress;
                IsConnected = true;
                AccessToken = accessToken;
                Permissions = permissions;
                SystemInfo = systemInfo;
                _visionExchangeServiceUrl = url;

                // Connected is set after the properties, so a hub event that passes the state
                // check sees the token and URL in place.
                lock (_stateLockObject)
                {
                    _state = VisionExchangeServiceState.Connected;
                }

                // Raised outside the lock, so handlers that call back into the service do not run
                // while it is held.
                Connected?.Invoke(this, EventArgs.Empty);

                return Permissions;
            }
            catch(Exception e)
            {
                _logger.Error($"Failed to conect");

                // A hub connection this attempt made is stopped and its handlers removed.
                if (_notifySystemStateChange != null)
                {
                    DisposeConnection();
                }

                IPAddress = string.Empty;
                IsConnected = false;
                AccessToken = string.Empty;
                Permissions = new List<UserPermission>();
                SystemInfo = new SystemInfo();

                _visionExchangeServiceUrl = string.Empty;

                lock (_stateLockObject)
                {
                    _state = VisionExchangeServiceState.Closed;
                }

                // The state is already Closed at this point, so the caller may retry the connect
                // after catching.
                throw e;
            }
        }

        /// <summary>
        /// Same sequence as Connect, except the login is sent as AuthType.Predefined with
        /// info.UserToken as the credential.
        /// </summary>
        public async Task<List<UserPermission>> ConnectWithUserToken(VisionExchangeServiceConnectionInfo info)
        {
            lock (_stateLockObject)
            {
                if (_state != VisionExchangeServiceState.Closed)
                {
                    _logger.Debug($"Invalid state {_state}");
                    return null;
                }
                _state = VisionExchangeServiceState.Connecting;
            }

            _logger.Debug($"Start connecting");

            try
            {
                var url = $"https://{info.IpAddress}:{Port}/api/v1/rest";
                var accessToken = string.Empty;
                var permissions = new List<UserPermission>();

                var res = await CreateRequest(url, "users", MMethod.POST)
                    .AddJsonBody(new User()
                    {
                        Name = info.Name,
                        Type = AuthType.Predefined,
                        Credential = info.UserToken,
                        ClientVersion = info.ClientVersion,
                        ClientType = info.ClientType,
                        Id = info.Id,
                        Payload = info.Payload
                    })
                    .Execute<User>(_httpClient);
                // With the status check bypassed, a rejected token shows up only as a missing
                // AccessToken.
                if (string.IsNullOrEmpty(res.AccessToken))
                {
                    throw new UnauthorizedAccessException();
                }
                accessToken = res.AccessToken;
                permissions = res.UserPermissions;

                SystemInfo systemInfo = new SystemInfo();
                if (permissions.Contains(UserPermission.Control))
                {
                    systemInfo = await CreateRequest(url, "system", MMethod.GET)
                        .SetAccessToken(accessToken)
                        .Execute<SystemInfo>(_httpClient);
                }

                _connection = new HubConnection($"https://{info.IpAddress}:{Port}/api/v1/signalr");
                _connection.Headers.Add("Authorization", $"Bearer {accessToken}");
                _connection.ConnectionSlow += OnConnectionSlow;
                _connection.Closed += OnConnectionClosed;
                _connection.Error += OnConnectionError;
                _connection.Reconnected += OnReconnected;
                _connection.Reconnecting += OnReconnecting;

                _proxy = _connection.CreateHubProxy("VisionPresenterEventsHub");
                _notifySystemStateChange = _proxy.On<Data.SystemState>("NotifySystemStateChange", OnSystemStateChanged);

                await _connection.Start();
                if (_connection.State != Microsoft.AspNet.SignalR.Client.ConnectionState.Connected)
                {
                    _logger.Error($"Failed to start SignalR conection");
                    throw new UnauthorizedAccessException();
                }

                _logger.Debug($"Finish connecting");

                IPAddress = info.IpAddress;
                Domain = info.IpAddress;
                IsConnected = true;
                AccessToken = accessToken;
                Permissions = permissions;
                SystemInfo = systemInfo;
                _visionExchangeServiceUrl = url;

                lock (_stateLockObject)
                {
                    _state = VisionExchangeServiceState.Connected;
                }

                Connected?.Invoke(this, EventArgs.Empty);

                return Permissions;
            }
            catch (Exception e)
            {
                _logger.Error($"Failed to conect");

                // A hub connection this attempt made is stopped and its handlers removed.
                if (_notifySystemStateChange != null)
                {
                    DisposeConnection();
                }

                IPAddress = string.Empty;
                IsConnected = false;
                AccessToken = string.Empty;
                Permissions = new List<UserPermission>();
                SystemInfo = new SystemInfo();

                _visionExchangeServiceUrl = string.Empty;

                lock (_stateLockObject)
                {
                    _state = VisionExchangeServiceState.Closed;
                }

                throw e;
            }
        }

        /// <summary>
        /// Acts only from Connected. The DELETE on users ends the server session. If that request
        /// fails, the failure is logged and teardown still runs. Closed is raised after the
        /// teardown, with a null eventArgs when no reason is given.
        /// </summary>
        public async Task<bool> Close(VisionExchangeServiceConnectionClosedEventArgs eventArgs = null)
        {
            lock (_stateLockObject)
            {
                // Returns false when not connected, for example when a hub error or a state change
                // has already torn the connection down.
                if (_state != VisionExchangeServiceState.Connected)
                {
                    _logger.Debug($"Invalid state {_state}");
                    return false;
                }
                _state = VisionExchangeServiceState.Closing;
            }

            try
            {
                await CreateRequest(_visionExchangeServiceUrl, "users", MMethod.DELETE)
                    .SetAccessToken(AccessToken)
                    .Execute<string>(_httpClient);
            }
            catch (Exception e)
            {
                _logger.Warning(e, $"Already disconnected before closing session");
            }

            // Runs whether or not the DELETE succeeded, so local resources are always released
            // once Closing was claimed.
            DisposeConnection();

            // Closed fires while the state is still Closing, so a Connect issued from a Closed
            // handler returns null. The same holds for every teardown path in this class.
            Closed?.Invoke(this, eventArgs);

            lock (_stateLockObject)
            {
                _state = VisionExchangeServiceState.Closed;
            }
            return true;
        }

        /// <summary>
        /// Uses plain http on the default port with a separate snapshot path and no access token.
        /// The URL is built from IPAddress, which is empty after teardown.
        /// </summary>
        public async Task<List<Snapshot>> GetSnapshotList()
        {
            return await CreateRequest($"http://{IPAddress}/snapshot/snapshotwebapi/api/v1/rest", "snapshots", MMethod.GET)
                .Execute<List<Snapshot>>(_httpClient);
        }

        public async Task<List<Meeting>> GetMeetingList()
        {
            return await CreateRequest(_visionExchangeServiceUrl, "meetings", MMethod.GET)
                .SetAccessToken(AccessToken)
                .Execute<List<Meeting>>(_httpClient);
        }

        /// <summary>
        /// Panel情報を更新する.
        /// Meeting ID は 0 固定, Panel ID は GetMeetingList で取得可能。
        /// </summary>
        /// <returns></returns>
        public async Task UpdatePanel(Panel panel)
        {
            // The panel is put into meeting 0. The response is parsed as a Panel but not returned.
            await CreateRequest(_visionExchangeServiceUrl, $"meetings/0/panels/{panel.Id}", MMethod.PUT)
                .SetAccessToken(AccessToken)
                .AddJsonBody(panel)
                .Execute<Panel>(_httpClient);
        }

        public async Task<MirroringServiceStatus> GetMirroringServiceStatus()
        {
            return await CreateRequest(_visionExchangeServiceUrl, "services/mirroring/status", MMethod.GET)
                .SetAccessToken(AccessToken)
                .Execute<MirroringServiceStatus>(_httpClient);
        }

        /// <summary>
        /// One background task downloads the snapshots in list order. Each snapshot gets a new
        /// HttpClient with the 10 second timeout. A failure marks only that snapshot Failed, and
        /// the loop goes on with the next one.
        /// </summary>
        public Task DownloadSnapshotList(List<Snapshot> snapshotList)
        {
            return Task.Factory.StartNew(() =>
            {
                snapshotList.ForEach(snapshot =>
                {
                    using (var client = new System.Net.Http.HttpClient() { Timeout = _restClientTimeout })
                    {
                        try
                        {
                            // State is written on the caller's Snapshot objects, so the caller can
                            // watch progress while the task runs.
                            snapshot.State = SnapshotDownloadState.Downloading;
                            var imageDownload = client.GetStreamAsync($"http://{IPAddress}/snapshot/snapshotwebapi/api/v1/rest/snapshots/{snapshot.Id}/image");
                            // Result blocks this worker thread until the stream arrives. For a
                            // name of "a/b/c" the file is saved as "c.jpg", and an empty name
                            // gives ".jpg".
                            _downloadFolder.Save(imageDownload.Result, $"{GetLocalFileName(snapshot.Name)}.jpg");
                            snapshot.State = SnapshotDownloadState.Completed;
                        }
                        catch (Exception e)
                        {
                            _logger.Error(e, $"Failed to download {snapshot.Name}.jpg");
                            snapshot.State = SnapshotDownloadState.Failed;
                        }
                    }
                });
            });
        }

        /// <summary>
        /// The whole url is the base with an empty resource, and the current access token is
        /// attached. It is empty after teardown.
        /// </summary>
        public async Task<Stream> GetStreamAsync(string url)
        {
            return await _httpClient.ExecuteGetStream(VisionExchangeStreamRequest.Create(url, string.Empty).SetAccessToken(AccessToken));
        }

        /// <summary>
        /// Builds the same image URL that DownloadSnapshotList fetches, on the plain http snapshot
        /// endpoint.
        /// </summary>
        public string GetSnapshotImageURL(string snapshotId)
        {
            return $"http://{IPAddress}/snapshot/snapshotwebapi/api/v1/rest/snapshots/{snapshotId}/image";
        }

        /// <summary>
        /// PC内のコンテンツ情報とパネル情報を照合し，コンテンツをパネルに表示する．
        /// また，フルスクリーンを指定することができる．
        /// </summary>
        /// <param name="serviceId"></param>
        /// <param name="sessionId"></param>
        /// <param name="panelId"></param>
        /// <param name="fullScreen"></param>
        public async Task ShowContentOnPanel(string serviceId, string sessionId, string panelId, bool fullScreen)
        {
            // Only the first meeting is used. If there is none, or the panel or the content is not
            // found, nothing is sent. If several entries match, the last match wins.
            var meetingList = await GetMeetingList();
            var meetingInfo = meetingList?.FirstOrDefault();
            if (meetingInfo == null)
            {
                return;
            }
            // Both flags must be set before anything is sent. panelInfo stays a placeholder until
            // a panel matches.
            bool isPanelInfo = false;
            bool isContentInfo = false;
            var panelInfo = new Panel();

            foreach (Panel panel in meetingInfo.PanelList)
            {
                if (panel.Id == panelId)
                {
                    panelInfo = panel;
                    isPanelInfo = true;
                }
            }

            foreach (Content content in meetingInfo.ContentList)
            {
                if (content.ServiceId == serviceId && content.SessionId == sessionId)
                {
                    // Content is copied onto whatever panelInfo holds. If no panel matched, it
                    // lands on the placeholder, which is never sent.
                    panelInfo.Content = content;
                    isContentInfo = true;
                }
            }

            if (isPanelInfo && isContentInfo)
            {
                // Both branches set IsFullScreen on the Panel object taken from the fetched
                // meeting list, then PUT it with the matched content.
                if (fullScreen)
                {
                    panelInfo.IsFullScreen = true;
                    await UpdatePanel(panelInfo);
                }
                else
                {
                    panelInfo.IsFullScreen = false;
                    await UpdatePanel(panelInfo);
                }
            }
        }

        #endregion

        #region private methods

        /// <summary>
        /// Every REST call has a 10 second timeout, and with the status check bypassed an error
        /// status does not throw.
        /// </summary>
        private VisionExchangeRestRequest CreateRequest(string baseAddress, string resource, MMethod method)
        {
            // SetTimeout takes milliseconds, so the 10 second span becomes 10000.
            return VisionExchangeRestRequest.Create(baseAddress, resource, method)
                .SetTimeout((int)_restClientTimeout.TotalMilliseconds)
                .BypassStatusCodeCheck(_ => true);
        }

        /// <summary>
        /// Hub callback. Every state is forwarded through SystemStateChanged before any teardown,
        /// so subscribers see the state that caused the close.
        /// </summary>
        private void OnSystemStateChanged(Data.SystemState state)
        {
            _logger.Debug($"Vision Exchange state changed to {state}");
            SystemStateChanged?.Invoke(this, new VisionExchangeServiceSystemStateChangedEventArg { Status = state });

            // Any state other than Meeting ends the session locally. No DELETE on users is sent,
            // and Closed carries the Information message type.
            if (state != Data.SystemState.Meeting)
            {
                lock (_stateLockObject)
                {
                    if (_state != VisionExchangeServiceState.Connected)
                    {
                        _logger.Debug($"Invalid state {_state}");
                        return;
                    }
                    _state = VisionExchangeServiceState.Closing;
                }

                DisposeConnection();

                Closed?.Invoke(this, new VisionExchangeServiceConnectionClosedEventArgs { Message = VisionExchangeServiceConnectionClosedMessageType.Information });
                lock (_stateLockObject)
                {
                    _state = VisionExchangeServiceState.Closed;
                }

            }
        }

        /// <summary>
        /// Runs for hub errors and for HandleNetworkDisconnect. It acts only from Connected, so a
        /// later error during or after a teardown is only logged at debug level.
        /// </summary>
        private void OnConnectionError(Exception exception)
        {
            lock (_stateLockObject)
            {
                if (_state != VisionExchangeServiceState.Connected)
                {
                    _logger.Debug($"Invalid state {_state}");
                    return;
                }
                _state = VisionExchangeServiceState.Closing;
            }

            _logger.Error($"Vision Exchange SignalR connection error {exception.Message}");

            DisposeConnection();

            // Reported with the Error message type, like the hub's own Closed event.
            Closed?.Invoke(this, new VisionExchangeServiceConnectionClosedEventArgs { Message = VisionExchangeServiceConnectionClosedMessageType.Error });
            lock (_stateLockObject)
            {
                _state = VisionExchangeServiceState.Closed;
            }

        }

        /// <summary>
        /// Reconnecting and Reconnected are only logged and do not change the state. A failed
        /// reconnect shows up through the Closed or Error handlers.
        /// </summary>
        private void OnReconnected()
        {
            _logger.Debug($"Vision Exchange SignalR reonnected");
        }

        private void OnReconnecting()
        {
            _logger.Debug("Vision Exchange SignalR reconnecting");
        }

        private void OnConnectionSlow()
        {
            _logger.Warning($"Vision Exchange SignalR connection is slow");
        }

        /// <summary>
        /// When DisposeConnection runs first, it detaches this handler before Stop, so a close
        /// started by the service does not come back here.
        /// </summary>
        private void OnConnectionClosed()
        {
            lock (_stateLockObject)
            {
                if (_state != VisionExchangeServiceState.Connected)
                {
                    _logger.Debug($"Invalid state {_state}");
                    return;
                }
                _state = VisionExchangeServiceState.Closing;
            }

            _logger.Information("Vision Exchange SignalR connectin closed");

            DisposeConnection();

            // A close that the service did not start is reported as Error, unlike the Information
            // type used for a system state change.
            Closed?.Invoke(this, new VisionExchangeServiceConnectionClosedEventArgs { Message = VisionExchangeServiceConnectionClosedMessageType.Error });
            lock (_stateLockObject)
            {
                _state = VisionExchangeServiceState.Closed;
            }

        }

        /// <summary>
        /// Requires a wired connection: _connection and _notifySystemStateChange must be non-null.
        /// It does not touch _state, because each caller manages its own Closing to Closed
        /// transition.
        /// </summary>
        private void DisposeConnection()
        {
            // Handlers are removed before Stop, so Stop's own Closed event does not re-enter
            // OnConnectionClosed while the state is Closing.
            _connection.Closed -= OnConnectionClosed;
            _connection.Error -= OnConnectionError;
            _connection.ConnectionSlow -= OnConnectionSlow;
            _connection.Reconnected -= OnReconnected;
            _connection.Reconnecting -= OnReconnecting;
            _notifySystemStateChange.Dispose();
            _notifySystemStateChange = null;
            _proxy = null;

            var connectionId = _connection.ConnectionId;
            try
            {
                // Stop waits at most one second. If Stop or Dispose throws, the error is logged,
                // _connection keeps the object and the cleanup below still runs.
                _connection.Stop(TimeSpan.FromSeconds(1));
                _connection.Dispose();
                _connection = null;
                _logger.Debug($"Disposed HubConnection id:{connectionId}");
            }
            catch (Exception e)
            {
                _logger.Error(e, $"Failed Dispose HubConnection id:{connectionId}");
            }

            // Permissions, SystemInfo and the REST URL are left as they are. Only the address,
            // token and connected flag are cleared.
            IPAddress = string.Empty;
            AccessToken = string.Empty;
            IsConnected = false;
        }

        /// <summary>
        /// Strips everything up to the last '/', '\\' or ':'. When none is present, LastIndexOfAny
        /// gives -1 and +1 gives 0, so "c:\\x\\y" becomes "y" and "y" stays "y". A trailing
        /// separator yields an empty string.
        /// </summary>
        private static string GetLocalFileName(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return string.Empty;
            }
            return name.Substring(name.LastIndexOfAny(new[] { '/', '\\', ':' }) + 1);
        }

        /// <summary>
        /// Replaces the target folder for downloads started after this call.
        /// </summary>
        public void InitializeDownloadFolder(string downloadFolderName)
        {
            _downloadFolder = new Folder(downloadFolderName);
        }

        /// <summary>
        /// パネル情報を取得する．
        /// </summary>
        /// <returns></returns>
        public async Task<List<Panel>> GetPanelList()
        {
            // Returns the panels of the first meeting only, or an empty list when the meeting list
            // is null or empty.
            var meetingList = await GetMeetingList();

            if (meetingList != null && meetingList.Count > 0)
            {
                return meetingList[0].PanelList;
            }
            else
            {
                return new List<Panel>();
            }
        }

        /// <summary>
        /// SystemInformationを取得する.
        /// </summary>
        /// <returns></returns>
        public async Task<SystemInfo> GetSystemInfo()
        {
            // Always requests system info, unlike the connect methods, which ask only when the
            // user has Control permission.
            return await CreateRequest(_visionExchangeServiceUrl, "system", MMethod.GET)
                .SetAccessToken(AccessToken)
                .Execute<SystemInfo>(_httpClient);
        }

        /// <summary>
        /// Shipのネットワークが黙って抜けたときのハンドリング
        /// </summary>
        public void HandleNetworkDisconnect()
        {
            // A new SocketException sends a silent network loss through the same path as a hub
            // error. Nothing happens unless the state is Connected, and Closed is raised with the
            // Error type.
            OnConnectionError(new SocketException());
        }

        #endregion
    }
}
