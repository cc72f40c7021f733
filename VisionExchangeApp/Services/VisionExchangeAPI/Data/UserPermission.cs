/*
 * Four permission kinds, Mirroring at 0 through Viewer at 3.
 */
namespace VisionExchangeApp.Services.VisionExchangeAPI.Data
{
    public enum UserPermission
    {
        Mirroring,
        Control,
        Download,
        Viewer,
    }
}
