using System;

namespace VisionExchangeApp.Services.VisionExchangeAPI.Data
{
    /// <summary>
    /// A snapshot on the device; State moves from Waiting to Completed or Failed while it downloads.
    /// </summary>
    public class Snapshot
    {
        private SnapshotDownloadState _state;

        public event EventHandler StateChanged;

        public string Id { get; set; }
        public string Name { get; set; }
        public string ThumbnailUri { get; set; }

        public SnapshotDownloadState State
        {
            get { return _state; }
            set
            {
                _state = value;
                StateChanged?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
