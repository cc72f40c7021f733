/*
 * App and system names and versions, opening store pages and URLs, clearing the web view cache,
 * and permissions, of which only StorageWrite exists; checks are synchronous, requests return a
 * task.
 */
using System.Threading.Tasks;

namespace VisionExchangeApp.Models.Services.Platform
{
    public interface IPlatformService
    {
        void OpenStore(string url);
        void ClearWebViewCache();
        string AppName { get; }
        string AppVersion { get; }
        string PlatformName { get; }
        string SystemVersion { get; }
        bool CheckPermission(PermissionType permissionType);
        Task RequestPermission(PermissionType permissionType);
        void OpenUrl(string url);
    }

    public enum PermissionType
    {
        StorageWrite
    }
}
