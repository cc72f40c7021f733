/*
 * Enumerates system states from startup through meetings and administration to shutdown or error.
 */
namespace VisionExchangeApp.Models.Services.VisionExchangeAPI.Data
{
    public enum SystemState
    {
        /// <summary>
        /// Being first, Initializing is zero, so an unset SystemState reads as Initializing.
        /// </summary>
        Initializing,
        Neutral,
        Meeting,
        MeetingFinalizing,
        Administrator,
        ShuttingDown,
        ShuttedDown,
        Error
    }
}
