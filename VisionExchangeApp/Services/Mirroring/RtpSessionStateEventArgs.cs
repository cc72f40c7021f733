/*
 * Event data carrying a new RtpSessionState value.
 */
using System;

namespace VisionExchangeApp.Services.Mirroring
{
    public class RtpSessionStateEventArgs : EventArgs
    {
        public RtpSessionState State { get; set; }
    }
}
