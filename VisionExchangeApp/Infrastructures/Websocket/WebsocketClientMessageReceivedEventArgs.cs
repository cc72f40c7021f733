/*
 * Holds the text of one received websocket message, set in the constructor and read-only
 * afterwards. RpcClient parses this text as JSON.
 */
using System;

namespace VisionExchangeApp.Infrastructures.Websocket
{
    public class WebsocketClientMessageReceivedEventArgs : EventArgs
    {
        private readonly string message;

        public WebsocketClientMessageReceivedEventArgs(string message)
        {
            this.message = message;
        }

        public string Message {
            get {
                return this.message;
            }
        }
    }
}
