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
            var port = new Random().Next(40000, 50000);
            var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            string authorization = null;
            var server = Task.Run(async () =>
            {
                var ctx = await listener.GetContextAsync();
                authorization = ctx.Request.Headers["Authorization"];
                var ws = (await ctx.AcceptWebSocketAsync(null)).WebSocket;
                var buffer = new byte[8192];
                while (true)
                {
                    var r = await ws.ReceiveAsync(buffer, CancellationToken.None);
                    var request = JObject.Parse(Encoding.UTF8.GetString(buffer, 0, r.Count));
                    var method = (string)request["method"];
                    if (method == "close")
                    {
                        await ws.CloseAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None);
                        return;
                    }
                    var response = new JObject
                    {
                        { "id", request["id"] }, { "method", method }, { "method_type", "response" },
                        { "result", method == "offer" ? new JObject { { "SessionId", "s1" }, { "VideoRtpPort", 5004 } } : null },
                        { "error", method == "offer" ? null : new JObject { { "code", 1 }, { "message", "bad" } } },
                    };
                    await ws.SendAsync(Encoding.UTF8.GetBytes(response.ToString()), WebSocketMessageType.Text, true, CancellationToken.None);
                }
            });
            var logger = new LoggerConfiguration().CreateLogger();
            var rpc = new MirroringRpcClient(new WebsocketClient(logger), logger);
            await rpc.Connect($"ws://127.0.0.1:{port}/api/v1/mirroring", "token-1");

            var answer = await rpc.Offer(new RtpSessionOffer { Name = "phone" });
            await Assert.ThrowsAsync<InvalidOperationException>(() => rpc.Update(new RtpSessionUpdate { VideoWidth = 1080, VideoHeight = 1920 }));
            var closing = rpc.CloseSession("s1");
            var finished = await Task.WhenAny(closing, Task.Delay(5000));

            Assert.Equal("Bearer token-1", authorization);
            Assert.Equal("s1", answer.SessionId);
            Assert.Equal(5004, answer.VideoRtpPort);
            Assert.Same(closing, finished);
            Assert.True(closing.IsFaulted);
            await server;
            listener.Stop();
        }
    }
}
