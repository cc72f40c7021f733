/*
 * Event arguments for a closed connection, carrying its ConnectionClosedMessageType value.
 */
using System;

namespace VisionExchangeApp.Services.VisionExchangeAPI
{
    public class ConnectionClosedEventArgs : EventArgs
    {
        public ConnectionClosedMessageType Message { get; set; }
    }
}
