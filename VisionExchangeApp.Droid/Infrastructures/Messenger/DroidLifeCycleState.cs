namespace VisionExchangeApp.Infrastructures.Messenger
{
    /// <summary>
    /// DroidLifeCycleState.
    /// </summary>
    public enum DroidLifeCycleState
    {
        /// <summary>Activity Resume.</summary>
        ActivityResumed,

        /// <summary>Activity Pause.</summary>
        ActivityPaused,

        /// <summary>Activity Stop.</summary>
        ActivityStopped,
    }
}
