/*
 * Event data carrying one reported RtpMediaStatus value.
 */
using System;

namespace VisionExchangeApp.Infrastractures.Rtp
{
    public class RtpMediaStatusNotifiedEventArgs : EventArgs
    {
        public RtpMediaStatus Status { get; set; }
    }

}
