/*
 * Event data with no fields; raising the event is the whole message.
 */
using System;

namespace VisionExchangeApp.Infrastractures.Rtp
{
    public class RtpPublishIFrameRequestedEventArgs : EventArgs
    {
    }
}
