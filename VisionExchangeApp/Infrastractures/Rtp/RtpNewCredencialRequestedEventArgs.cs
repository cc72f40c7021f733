/*
 * Event data carrying an RtpCredencial for a new-credential request.
 */
using System;

namespace VisionExchangeApp.Infrastractures.Rtp
{
    public class RtpNewCredencialRequestedEventArgs : EventArgs
    {
        public RtpCredencial Credential { get; set; }
    }
}
