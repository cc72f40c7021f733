namespace VisionExchangeApp.Infrastructures.Messenger
{
    /// <summary>
    /// Sent by the activity on resume, pause and stop.
    /// </summary>
    public class DroidLifeCycleNotify
    {
        public DroidLifeCycleState State { get; set; }
    }
}
