using Newtonsoft.Json.Linq;

namespace VisionExchangeApp.Infrastractures.Rpc
{
    /// <summary>
    /// Error bodies sent in an RPC response; each read gives a new object.
    /// </summary>
    public static class RpcErrorCode
    {
        public static JObject Failed => new JObject { { "code", -1 }, { "message", "Failed" } };
    }
}
