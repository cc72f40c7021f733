/*
 * Empty event data; the Closed event carries no details.
 */
using System;

namespace VisionExchangeApp.Infrastructures.Websocket
{
    public class WebsocketClientClosedEventArgs : EventArgs
    {
    }
}
