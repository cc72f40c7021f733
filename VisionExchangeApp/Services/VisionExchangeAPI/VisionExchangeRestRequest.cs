/*
 * Describes one REST call, built by Create and a chain of setters that each return the same
 * instance. The defaults are GET, empty strings, no body, a 10-second timeout and no status check.
 * Execute passes the finished request to a client.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace VisionExchangeApp.Services.VisionExchangeAPI
{
    public class VisionExchangeRestRequest
    {
        public MMethod Method { get; private set; } = MMethod.GET;
        public string BaseAddress { get; private set; } = string.Empty;
        public string Resource { get; private set; } = string.Empty;
        public object BodyObject { get; private set; } = null;
        /// <summary>
        /// An empty token makes the client clear its Authorization header.
        /// </summary>
        public string AccessToken { get; private set; } = string.Empty;
        public int Timeout { get; private set; } = 10000;
        /// <summary>
        /// Returning false makes the client return default without reading the response body.
        /// </summary>
        public Func<HttpStatusCode, bool> BypassStatusCodeCheckAction { get; private set; } = null;

        /// <summary>
        /// The private constructor makes Create the only way to obtain an instance.
        /// </summary>
        private VisionExchangeRestRequest() { }

        public static VisionExchangeRestRequest Create(string baseAddress, string resource, MMethod method)
        {
            return new VisionExchangeRestRequest
            {
                Method = method,
                BaseAddress = baseAddress,
                Resource = resource
            };
        }

        /// <summary>
        /// The client sends the body only for POST and PUT, so a body is ignored for GET and
        /// DELETE.
        /// </summary>
        public VisionExchangeRestRequest AddJsonBody(object body)
        {
            BodyObject = body;
            return this;
        }

        public VisionExchangeRestRequest SetAccessToken(string token)
        {
            AccessToken = token;
            return this;
        }

        public VisionExchangeRestRequest SetTimeout(int timeoutMS)
        {
            Timeout = timeoutMS;
            return this;
        }

        public VisionExchangeRestRequest BypassStatusCodeCheck(Func<System.Net.HttpStatusCode, bool> action)
        {
            BypassStatusCodeCheckAction = action;
            return this;
        }

        public async Task<T> Execute<T>(IVisionExchangeHttpClient client)
        {
            return await client.Execute<T>(this);
        }
    }
}
