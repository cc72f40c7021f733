/*
 * Off is 0 and so the default value; On is 1.
 */
namespace VisionExchangeApp.Infrastructures.Codec
{
    public enum ScreenPowerState
    {
        Off,
        On
    }
}
