/*
 * Waiting is 0, the default, then Downloading, Completed and Failed at 3.
 */
namespace VisionExchangeApp.Services.VisionExchangeAPI.Data
{
    public enum SnapshotDownloadState
    {
        Waiting, Downloading, Completed, Failed
    }
}
