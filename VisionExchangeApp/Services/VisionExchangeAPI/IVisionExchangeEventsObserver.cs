namespace VisionExchangeApp.Services.VisionExchangeAPI
{
    /// <summary>
    /// Vision API Hub Event observer.
    /// </summary>
    public interface IVisionExchangeEventsObserver
    {
        /// <summary>
        /// Start the Hub stream.
        /// </summary>
        void StartObserve();

        /// <summary>
        /// Stop the hub connection and close all subscriptions.
        /// </summary>
        void StopObserve();

        /// <summary>
        /// Add new Subscription.
        /// </summary>
        /// <param name="veEvent">The event handler in the Hub.</param>
        void AddEvent(VisionExchangeServiceEvent veEvent);

        /// <summary>
        /// Remove a subscription.
        /// </summary>
        /// <param name="eventName">The name of the subscription.</param>
        void RemoveEvent(string eventName);
    }
}
