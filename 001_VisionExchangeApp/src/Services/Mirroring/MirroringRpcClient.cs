using System;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Serilog;
using VisionExchangeApp.Infrastractures.Rpc;
using VisionExchangeApp.Infrastructures.Websocket;

namespace VisionExchangeApp.Services.Mirroring
{
    /// <summary>
    /// The mirroring session's RPC requests: offer, update and close. A response whose error has
    /// members, or none within the timeout, throws.
    /// </summary>
    public class MirroringRpcClient : RpcClient
    {
        private static readonly TimeSpan RequestTimeout = TimeSpan.FromSeconds(10);

        public MirroringRpcClient(IWebsocketClient socket, ILogger logger) : base(socket, logger)
        {
        }

        public async Task<RtpSessionAnswer> Offer(RtpSessionOffer offer)
        {
            return (await Request("offer", JObject.FromObject(offer))).ToObject<RtpSessionAnswer>();
        }

        public Task Update(RtpSessionUpdate update)
        {
            return Request("update", JObject.FromObject(update));
        }

        public Task CloseSession(string sessionId)
        {
            return Request("close", new JObject { { "SessionId", sessionId } });
        }

        private async Task<JObject> Request(string method, JObject args)
        {
            var call = Invoke(method, args);
            if (await Task.WhenAny(call, Task.Delay(RequestTimeout)) != call)
            {
                throw new TimeoutException($"No response to {method}");
            }
            // Leaves the socket's receive thread, which completes the call.
            await Task.Yield();
            var response = await call;
            if (response.Item2 != null && response.Item2.HasValues)
            {
                throw new InvalidOperationException($"{method} failed: {response.Item2}");
            }
            return response.Item1;
        }
    }
}
