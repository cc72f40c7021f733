/*
 * Holds a base address, resource and access token for a stream request, built with Create and then
 * SetAccessToken, which returns the same instance so the calls chain.
 */
namespace VisionExchangeApp.Services.VisionExchangeAPI
{
    public class VisionExchangeStreamRequest
    {
        /// <summary>
        /// A request made without SetAccessToken keeps the empty default token rather than null.
        /// </summary>
        public string BaseAddress { get; private set; } = string.Empty;
        public string Resource { get; private set; } = string.Empty;
        public string AccessToken { get; private set; } = string.Empty;

        /// <summary>
        /// Instances come only from Create, then the fluent setters.
        /// </summary>
        private VisionExchangeStreamRequest() { }

        public static VisionExchangeStreamRequest Create(string baseAddress, string resource)
        {
            return new VisionExchangeStreamRequest
            {
                BaseAddress = baseAddress,
                Resource = resource
            };
        }

        public VisionExchangeStreamRequest SetAccessToken(string token)
        {
            AccessToken = token;
            return this;
        }
    }
}
