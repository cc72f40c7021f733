using System;

namespace VisionExchangeApp.Models.Infrastructures.Codec
{
    /// <summary>
    /// The buffer is valid only while the Encoded handler runs.
    /// </summary>
    public class VideoDataEncodedEventArgs : EventArgs
    {
        public IntPtr Buffer { get; set; }
        public int BufferLength { get; set; }
        public ulong Timestamp { get; set; }
        public VideoBitstreamFormat Format { get; set; }
    }
}
