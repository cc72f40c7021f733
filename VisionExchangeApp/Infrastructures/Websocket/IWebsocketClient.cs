/*
 * Task-based WebSocket client; the header list of name/value pairs, unlike a dictionary, allows
 * repeated names, and messages are strings. Four events cover opening, closing, incoming messages
 * and failures.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace VisionExchangeApp.Infrastructures.Websocket
{
    public interface IWebsocketClient
    {
        Task OpenTaskAsync(string url, List<KeyValuePair<string, string>> headers);
        Task CloseTaskAsync();
        Task SendTaskAsync(string message);

        event EventHandler<WebsocketClientOpenedEventArgs> Opened;
        event EventHandler<WebsocketClientClosedEventArgs> Closed;
        event EventHandler<WebsocketClientMessageReceivedEventArgs> MessageReceived;
        event EventHandler<WebsocketClientFailedEventArgs> Failed;
    }
}
