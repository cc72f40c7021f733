/*
 * Int-backed states from Initializing at 0 to Error at 7, in declared order.
 */
namespace VisionExchangeApp.Services.VisionExchangeAPI.Data
{
    public enum SystemState : int
    {
        Initializing = 0,
        Neutral,
        Meeting,
        MeetingFinalizing,
        Administrator,
        ShuttingDown,
        ShuttedDown,
        Error,
    }
}
