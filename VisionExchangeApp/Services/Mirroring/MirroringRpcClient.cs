/*
 * Wraps the inherited Invoke for the mirroring session: Offer serialises its argument to a JObject
 * and maps the reply to an RtpSessionAnswer, while Update and CloseSession only await completion.
 * All three go through Request, so each caller sees either the response's result object or an
 * InvalidOperationException whose message carries the method name and the error token.
 */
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
    /// members throws.
    /// </summary>
    public class MirroringRpcClient : RpcClient
    {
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
            // The close argument is built by hand with a single SessionId member instead of being
            // serialised from a type.
            return Request("close", new JObject { { "SessionId", sessionId } });
        }

        private async Task<JObject> Request(string method, JObject args)
        {
            var response = await Invoke(method, args);
            // Leaves the socket's receive thread, which completes the call.
            await Task.Yield();
            // Only an error token with children fails the call; a null error or an empty object
            // such as {} counts as success.
            if (response.Item2 != null && response.Item2.HasValues)
            {
                throw new InvalidOperationException($"{method} failed: {response.Item2}");
            }
            return response.Item1;
        }
    }
}
