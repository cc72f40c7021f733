namespace VisionExchangeApp.Services.VisionExchangeAPI
{
    using System.IO;
    using System.Net.Http;
    using System.Threading.Tasks;
    using Newtonsoft.Json;
    using Serilog;

    /// <summary>
    /// Interface Vision Exchange Api Client.
    /// </summary>
    public interface IVisionExchangeHttpClient
    {
        /// <summary>
        /// Send a http request to Api and process response.
        /// </summary>
        /// <param name="request">The instance of <see cref="VisionExchangeRestRequest"/>.</param>
        /// <typeparam name="T">Response type.</typeparam>
        /// <returns>Deserialized response.</returns>
        Task<T> Execute<T>(VisionExchangeRestRequest request);

        /// <summary>
        /// Execute a http get request for stream content.
        /// </summary>
        /// <param name="request">The instance of <see cref="VisionExchangeStreamRequest"/>.</param>
        /// <returns>The stream of the response.</returns>
        Task<Stream> ExecuteGetStream(VisionExchangeStreamRequest request);
    }
}
