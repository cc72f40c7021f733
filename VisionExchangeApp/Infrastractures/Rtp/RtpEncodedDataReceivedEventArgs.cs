/*
 * Carries a block of encoded data as a native pointer, with its byte size and a timestamp.
 */
using System;

namespace VisionExchangeApp.Infrastractures.Rtp
{
    public class RtpEncodedDataReceivedEventArgs : EventArgs
    {
        public IntPtr Data { get; set; }
        public int Size { get; set; }
        public ulong Timestamp { get; set; }
    }
}
