/*
 * Event data carrying the requested bit rate as an int.
 */
using System;

namespace VisionExchangeApp.Infrastractures.Rtp
{
    public class RtpUpdateBitRateRequestedEventArgs : EventArgs
    {
        public int BitRate { get; set; }
    }
}
