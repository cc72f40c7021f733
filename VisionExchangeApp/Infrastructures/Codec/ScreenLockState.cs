/*
 * Unlock is 0 and so the default value; Lock is 1.
 */
namespace VisionExchangeApp.Infrastructures.Codec
{
    public enum ScreenLockState
    {
        Unlock,
        Lock
    }
}
