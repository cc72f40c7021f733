namespace VisionExchangeApp.Services.VisionExchangeAPI
{
    using System;

    /// <summary>
    /// Vision Exchange Event Hub subscription.
    /// </summary>
    public interface IVisionExchangeEventsHubProxy : IDisposable
    {
        /// <summary>
        /// Subscribe to strongly typed data being sent from the server to the hub proxy.
        /// </summary>
        /// <param name="eventName">The name of the Hub event to register the handler for.</param>
        /// <param name="onData">Message from server.</param>
        /// <typeparam name="T">The type of data expected from the server.</typeparam>
        /// <returns>A <see cref="IDisposable"/> that subscription registered.</returns>
        IDisposable On<T>(string eventName, Action<T> onData);

        /// <summary>
        /// Unsubscribe all subscription on name.
        /// </summary>
        /// <param name="eventName">The name of the Hub event to register the handler for.</param>
        void Off(string eventName);
    }
}
