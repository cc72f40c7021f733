using System;

namespace VisionExchangeApp.Infrastructures.Websocket
{
    /// <summary>
    /// Carries one received WebSocket text message, exposed unchanged through Message.
    /// </summary>
    public class WebsocketClientMessageReceivedEventArgs : EventArgs
    {
        private readonly string v;

        public WebsocketClientMessageReceivedEventArgs(string v)
        {
            this.v = v;
        }

        public string Message {
            get {
                return this.v;
            }
        }
    }
}
