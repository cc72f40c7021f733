/*
 * Classifies a connection-closed message as none, informational or an error.
 */
namespace VisionExchangeApp.Services.VisionExchangeAPI
{
    public enum ConnectionClosedMessageType
    {
        /// <summary>
        /// None is zero, so it is the default value.
        /// </summary>
        None,
        Information,
        Error
    }
}
