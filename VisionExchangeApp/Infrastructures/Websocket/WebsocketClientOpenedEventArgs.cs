/*
 * Empty event data; the Opened event carries no details.
 */
using System;

namespace VisionExchangeApp.Infrastructures.Websocket
{
    public class WebsocketClientOpenedEventArgs : EventArgs
    {
    }
}
