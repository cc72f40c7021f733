/*
 * Client contract for a remote system: Connect or ConnectWithUserToken takes connection info and
 * returns the granted permission list, and Close returns a bool. Beyond connecting, it lists
 * meetings, panels and snapshots, downloads a snapshot list, fetches streams by URL, shows a
 * session's content on a panel, optionally full screen, and reads system info. Connected, Closed
 * and SystemStateChanged events report changes, and HandleNetworkDisconnect takes a lost network.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using VisionExchangeApp.Services.VisionExchangeAPI.Data;

namespace VisionExchangeApp.Services.VisionExchangeAPI
{
    public interface IVisionExchangeService
    {
        event EventHandler Connected;
        event EventHandler Closed;
        event EventHandler<VisionExchangeServiceSystemStateChangedEventArg> SystemStateChanged;

        string IPAddress { get; }
        string Domain { get; }
        /// <summary>
        /// Port is the only settable property here; every other one is read-only.
        /// </summary>
        uint Port { get; set; }
        string AccessToken { get; }
        bool IsConnected { get; }
        List<UserPermission> Permissions { get; }
        SystemInfo SystemInfo { get; }

        Task<List<UserPermission>> Connect(VisionExchangeServiceConnectionInfo info);
        Task<List<UserPermission>> ConnectWithUserToken(
            VisionExchangeServiceConnectionInfo info);
        /// <summary>
        /// eventArgs defaults to null, so callers may close without passing close details.
        /// </summary>
        Task<bool> Close(VisionExchangeServiceConnectionClosedEventArgs eventArgs = null);
        Task<List<Meeting>> GetMeetingList();
        Task UpdatePanel(Panel panel);
        Task<MirroringServiceStatus> GetMirroringServiceStatus();
        Task<List<Snapshot>> GetSnapshotList();
        Task DownloadSnapshotList(List<Snapshot> snapshotList);
        Task<Stream> GetStreamAsync(string url);
        Task ShowContentOnPanel(string serviceId, string sessionId, string panelId, bool fullScreen);
        void InitializeDownloadFolder(string downloadFolderName);

        Task<List<Panel>> GetPanelList();

        Task<SystemInfo> GetSystemInfo();

        void HandleNetworkDisconnect();
    }

    /// <summary>
    /// None is 0 and so the default message type.
    /// </summary>
    public enum VisionExchangeServiceConnectionClosedMessageType
    {
        None,
        Information,
        Error,
    }

    public enum VisionExchangeServiceState
    {
        Connecting,
        Connected,
        Closing,
        Closed,
    }
}
