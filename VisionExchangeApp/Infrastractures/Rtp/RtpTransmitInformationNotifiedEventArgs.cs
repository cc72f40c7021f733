/*
 * Event data wrapping one RtpTransmitInformation struct, which is copied on each get.
 */
using System;

namespace VisionExchangeApp.Infrastractures.Rtp
{
    public class RtpTransmitInformationNotifiedEventArgs : EventArgs
    {
        public RtpTransmitInformation Information { get; set; }
    }
}
