/*
 * Stopped is 0 and so the default; then Transmitting and Stopping.
 */
namespace VisionExchangeApp.Infrastractures.Rtp
{
    public enum RtpTransmitterStete
    {
        Stopped = 0,
        Transmitting,
        Stopping
    }
}
