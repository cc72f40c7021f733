/*
 * Opens a ClientWebSocket, then runs one background receive loop per connection. The loop joins
 * message fragments and raises MessageReceived for each whole message. Closing is cooperative:
 * CloseTaskAsync flags the close, starts the handshake and waits for the loop, which ends by
 * raising Closed. Any other error in the loop raises Failed. The loop owns the socket and disposes
 * it when it ends, while sends share it through a one-slot semaphore.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Serilog;

namespace VisionExchangeApp.Infrastructures.Websocket
{
    /// <summary>
    /// Text WebSocket over ClientWebSocket with the platform's normal certificate check. Events
    /// are raised on the receive loop's thread; sends are serialized.
    /// </summary>
    public class WebsocketClient : IWebsocketClient
    {
        private readonly ILogger _logger;
        /// <summary>
        /// One slot, because ClientWebSocket allows only one send in flight; concurrent
        /// SendTaskAsync calls queue here.
        /// </summary>
        private readonly SemaphoreSlim _sendLock = new SemaphoreSlim(1, 1);
        private ClientWebSocket _socket;
        /// <summary>
        /// Starts as a completed task, so it is never null when awaited.
        /// </summary>
        private Task _receiveLoop = Task.CompletedTask;
        /// <summary>
        /// Set by CloseTaskAsync and read on the loop's thread, hence volatile. While it is set, an
        /// exception in the loop is reported as Closed instead of Failed.
        /// </summary>
        private volatile bool _closeRequested;

        /// <summary>
        /// Each event starts with an empty handler, so raising it needs no null check.
        /// </summary>
        public event EventHandler<WebsocketClientOpenedEventArgs> Opened = (s, e) => { };
        public event EventHandler<WebsocketClientClosedEventArgs> Closed = (s, e) => { };
        public event EventHandler<WebsocketClientMessageReceivedEventArgs> MessageReceived = (s, e) => { };
        public event EventHandler<WebsocketClientFailedEventArgs> Failed = (s, e) => { };

        public WebsocketClient(ILogger logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// Raises Failed and throws when the connection cannot be opened.
        /// </summary>
        public async Task OpenTaskAsync(string url, List<KeyValuePair<string, string>> headers)
        {
            var socket = new ClientWebSocket();
            // A null header list means no extra headers.
            foreach (var header in headers ?? new List<KeyValuePair<string, string>>())
            {
                socket.Options.SetRequestHeader(header.Key, header.Value);
            }
            try
            {
                // No cancellation token: the wait ends only when the connection succeeds or fails.
                await socket.ConnectAsync(new Uri(url), CancellationToken.None);
            }
            catch (Exception e)
            {
                _logger.Error(e, $"Failed to open WebSocket {url}");
                // Disposed here because this socket was never handed to a receive loop.
                socket.Dispose();
                Failed(this, new WebsocketClientFailedEventArgs(e));
                throw;
            }
            // The socket is stored only after a successful connect. Opened is raised before the
            // loop starts, so it always comes before the first MessageReceived.
            _socket = socket;
            _logger.Debug($"WebSocket opened {url}");
            Opened(this, new WebsocketClientOpenedEventArgs());
            _receiveLoop = Task.Run(() => ReceiveLoop(socket));
        }

        /// <summary>
        /// Returns once the receive loop has ended, after its Closed (or Failed) event.
        /// </summary>
        public async Task CloseTaskAsync()
        {
            var socket = _socket;
            // Nothing to do when the socket was never opened or is no longer Open, for example
            // after the peer has already closed it.
            if (socket == null || socket.State != WebSocketState.Open)
            {
                return;
            }
            // Set before the handshake, so any exception the loop sees from here on counts as this
            // client's own close.
            _closeRequested = true;
            try
            {
                // CloseAsync sends a close frame and waits for the peer's reply. Meanwhile the
                // loop keeps reading in the CloseSent state.
                await socket.CloseAsync(WebSocketCloseStatus.NormalClosure, string.Empty, CancellationToken.None);
            }
            catch (Exception e)
            {
                _logger.Warning(e, "Failed to close WebSocket");
            }
            // Returns only after the loop has raised Closed or Failed and disposed the socket.
            await _receiveLoop;
        }

        public async Task SendTaskAsync(string message)
        {
            // Throws before taking the lock when no connection has been opened.
            var socket = _socket ?? throw new InvalidOperationException("WebSocket is not open");
            await _sendLock.WaitAsync();
            try
            {
                // The whole string goes out as one UTF-8 text frame, with endOfMessage set to
                // true.
                await socket.SendAsync(new ArraySegment<byte>(Encoding.UTF8.GetBytes(message)), WebSocketMessageType.Text, true, CancellationToken.None);
            }
            finally
            {
                // Released in finally, so a failed send never blocks later sends.
                _sendLock.Release();
            }
        }

        /// <summary>
        /// Reads whole text messages until the close handshake (Closed) or an error (Failed).
        /// </summary>
        private async Task ReceiveLoop(ClientWebSocket socket)
        {
            // Reads in 8192-byte pieces. For example, a 20000-byte message arrives as reads of
            // 8192, 8192 and 3616 bytes, gathered in message.
            var buffer = new byte[8192];
            var message = new MemoryStream();
            try
            {
                // CloseSent keeps the loop reading after this client's close frame, so the peer's
                // answering close frame is taken in.
                while (socket.State == WebSocketState.Open || socket.State == WebSocketState.CloseSent)
                {
                    var result = await socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
                    if (result.MessageType == WebSocketMessageType.Close)
                    {
                        // A close frame from the peer ends reading, and any partly gathered
                        // message is dropped.
                        break;
                    }
                    // Text is decoded only at EndOfMessage, so a multi-byte character split across
                    // two reads stays whole.
                    message.Write(buffer, 0, result.Count);
                    if (!result.EndOfMessage)
                    {
                        continue;
                    }
                    var text = Encoding.UTF8.GetString(message.ToArray());
                    // Setting the length to zero empties the stream for the next message but keeps
                    // its capacity.
                    message.SetLength(0);
                    // A handler exception is logged and the loop goes on, so one bad message does
                    // not end the connection.
                    try
                    {
                        MessageReceived(this, new WebsocketClientMessageReceivedEventArgs(text));
                    }
                    catch (Exception e)
                    {
                        _logger.Error(e, "Failed to handle a WebSocket message");
                    }
                }
                // CloseReceived means the peer started the close. Its close frame is answered here
                // to finish the handshake.
                if (socket.State == WebSocketState.CloseReceived)
                {
                    await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, string.Empty, CancellationToken.None);
                }
                _logger.Debug("WebSocket closed");
                Closed(this, new WebsocketClientClosedEventArgs());
            }
            catch (Exception e) when (_closeRequested)
            {
                // Our own close: the peer may drop the connection right after its close frame.
                _logger.Debug($"WebSocket closed ({e.Message})");
                Closed(this, new WebsocketClientClosedEventArgs());
            }
            catch (Exception e)
            {
                _logger.Warning($"WebSocket failed ({e.Message})");
                Failed(this, new WebsocketClientFailedEventArgs(e));
            }
            finally
            {
                // Once started, the loop owns the socket and disposes it on every exit path.
                socket.Dispose();
            }
        }
    }
}
