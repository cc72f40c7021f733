/*
 * Passcode is 0 and so the default; Predefined is 1.
 */
namespace VisionExchangeApp.Services.VisionExchangeAPI.Data
{
    public enum AuthType
    {
        Passcode, Predefined
    }
}
