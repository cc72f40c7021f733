/*
 * Event data wrapping one RtpReceiveInformation value for a notification.
 */
using System;

namespace VisionExchangeApp.Infrastractures.Rtp
{
    public class RtpReceiveInformationNotifiedEventArgs : EventArgs
    {
        public RtpReceiveInformation Information { get; set; }
    }
}
