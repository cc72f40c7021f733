/*
 * Tests the mirroring RPC client over the app's WebsocketClient against an HttpListener, where
 * each Serve call accepts one WebSocket connection. The first client sends an offer, a failing
 * update and an unanswered update, then closes. A second client on a new connection sends
 * CloseSession, and the peer closes the socket. Results are collected while the connections run
 * and asserted at the end. Each pending call is raced against a five-second delay, so a hang shows
 * up as a failed Assert.Same rather than a stuck test.
 */
using System.Net;
using System.Net.WebSockets;
using System.Text;
using Newtonsoft.Json.Linq;
using Serilog;
using VisionExchangeApp.Infrastructures.Websocket;
using VisionExchangeApp.Services.Mirroring;
using Xunit;

namespace VisionExchangeApp.Tests
{
    /// <summary>
    /// The mirroring session's RPC over the app's WebsocketClient, against a local WebSocket peer.
    /// </summary>
    public class MirroringRpcTests
    {
        [Fact]
        public async Task RequestsAreAnsweredByIdErrorsThrowAndACloseFailsTheWaitingCall()
        {
            // Random.Next's upper bound is exclusive, so the port is 40000 to 49999; both
            // connections use it.
            var port = new Random().Next(40000, 50000);
            var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            string authorization = null;
            // Answers each connection's requests: offer with a result and no error member, an
            // update with an error, an update of no size not at all; close closes the socket.
            async Task Serve()
            {
                var ctx = await listener.GetContextAsync();
                // Overwritten on every connection, so the final check sees the second one; both
                // clients sent the same token.
                authorization = ctx.Request.Headers["Authorization"];
                var ws = (await ctx.AcceptWebSocketAsync(null)).WebSocket;
                var buffer = new byte[8192];
                while (true)
                {
                    var r = await ws.ReceiveAsync(buffer, CancellationToken.None);
                    // A close frame leaves request null, which the next check handles like a close
                    // request.
                    var request = r.MessageType == WebSocketMessageType.Close ? null : JObject.Parse(Encoding.UTF8.GetString(buffer, 0, r.Count));
                    var method = (string)request?["method"];
                    if (request == null || method == "close")
                    {
                        await ws.CloseAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None);
                        return;
                    }
                    if (method == "update" && (int)request["params"]["VideoWidth"] == 0)
                    {
                        continue;
                    }
                    // The response echoes the request id, which is how the client matches an
                    // answer to its waiting call.
                    var response = new JObject { { "id", request["id"] }, { "method", method }, { "method_type", "response" } };
                    if (method == "offer") response.Add("result", new JObject { { "SessionId", "s1" }, { "VideoRtpPort", 5004 } });
                    else response.Add("error", new JObject { { "code", 1 }, { "message", "bad" } });
                    await ws.SendAsync(Encoding.UTF8.GetBytes(response.ToString()), WebSocketMessageType.Text, true, CancellationToken.None);
                }
            }
            var server = Serve();
            var logger = new LoggerConfiguration().CreateLogger();
            var rpc = new MirroringRpcClient(new WebsocketClient(logger), logger);
            await rpc.Connect($"ws://127.0.0.1:{port}/api/v1/mirroring", "token-1");

            // WaitAsync caps the wait at five seconds, so a missing response fails the test.
            var answer = await rpc.Offer(new RtpSessionOffer { Name = "phone" }).WaitAsync(TimeSpan.FromSeconds(5));
            // The error member in the peer's reply makes the call throw InvalidOperationException.
            await Assert.ThrowsAsync<InvalidOperationException>(() => rpc.Update(new RtpSessionUpdate { VideoWidth = 1080, VideoHeight = 1920 }));
            // Our own close fails the call that is still waiting.
            var unanswered = rpc.Update(new RtpSessionUpdate());
            await rpc.Close();
            var failed = await Task.WhenAny(unanswered, Task.Delay(5000));
            // Awaiting the server makes sure the first connection has finished before the next
            // Serve waits for a new one.
            await server;

            // The device's close fails it too.
            server = Serve();
            rpc = new MirroringRpcClient(new WebsocketClient(logger), logger);
            await rpc.Connect($"ws://127.0.0.1:{port}/api/v1/mirroring", "token-1");
            var closing = rpc.CloseSession("s1");
            var finished = await Task.WhenAny(closing, Task.Delay(5000));

            Assert.Equal("Bearer token-1", authorization);
            Assert.Equal("s1", answer.SessionId);
            Assert.Equal(5004, answer.VideoRtpPort);
            // Same shows the call finished before the five-second delay, and IsFaulted shows it
            // failed rather than returning a result.
            Assert.Same(unanswered, failed);
            Assert.True(unanswered.IsFaulted);
            Assert.Same(closing, finished);
            Assert.True(closing.IsFaulted);
            await server;
            listener.Stop();
        }
    }
}
