/*
 * Wraps the exception behind a socket failure and exposes only its Message text. Reading
 * ErrorMessage needs the exception to be non-null.
 */
using System;

namespace VisionExchangeApp.Infrastructures.Websocket
{
    public class WebsocketClientFailedEventArgs : EventArgs
    {
        private readonly Exception exception;

        public WebsocketClientFailedEventArgs(Exception exception)
        {
            this.exception = exception;
        }

        public string ErrorMessage {
            get {
                return this.exception.Message;
            }
        }
    }
}
