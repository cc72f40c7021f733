/*
 * Off is -1, so Emerg through Debug take the values 0 to 7 in declared order.
 */
namespace VisionExchangeApp.Infrastractures.Rtp
{
    public enum RtpLogLevel
    {
        Off = -1,
        Emerg,
        Alert,
        Crit,
        Err,
        Warning,
        Notice,
        Info,
        Debug
    }
}
