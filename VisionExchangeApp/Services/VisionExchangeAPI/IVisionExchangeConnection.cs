namespace VisionExchangeApp.Services.VisionExchangeAPI
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using Microsoft.AspNet.SignalR.Client;

    /// <summary>
    /// Signal-R connection to Vision Exchange WebAPI interface.
    /// Implements the SignalR interface.
    /// </summary>
    public interface IVisionExchangeConnection : IDisposable
    {
        /// <summary>
        /// Event triggered when connection close.
        /// </summary>
        event Action Closed;

        /// <summary>
        /// Event triggered when there is a error in the connection.
        /// </summary>
        event Action<Exception> Error;

        /// <summary>
        /// Event triggered when the connection is slow.
        /// </summary>
        event Action ConnectionSlow;

        /// <summary>
        /// Event triggered when connection reconnect.
        /// </summary>
        event Action Reconnected;

        /// <summary>
        /// Event triggered when connection retry reconnect.
        /// </summary>
        event Action Reconnecting;

        /// <summary>
        /// Current connection state.
        /// </summary>
        ConnectionState State { get; }

        /// <summary>
        /// Service url.
        /// </summary>
        string Url { get; }

        /// <summary>
        /// Connection identifier.
        /// </summary>
        string ConnectionId { get; }

        /// <summary>
        /// Connection headers key-value pair.
        /// </summary>
        IDictionary<string, string> Headers { get; }

        /// <summary>
        /// Create a Hub proxy for a specific hub by its name and register to all subscriptions.
        /// </summary>
        /// <param name="hubName">Name of the hub.</param>
        /// <returns>An instance of <see cref="IVisionExchangeEventsHubProxy"/>.</returns>
        IVisionExchangeEventsHubProxy CreateHubProxy(string hubName);

        /// <summary>
        /// Start the Hub stream.
        /// </summary>
        /// <returns>A <see cref="Task"/> responsible for triggering continuations when the connection is closed.</returns>
        Task Start();

        /// <summary>
        /// Stop the hub connection and close all subscriptions.
        /// </summary>
        /// <param name="timespan">Specifies a timeout to use while canceling.</param>
        void Stop(TimeSpan timespan);

        /// <summary>
        /// Stop the hub connection and close all subscriptions.
        /// </summary>
        /// <param name="ex">Exception that trigger connection closing.</param>
        void Stop(Exception ex);
    }
}
