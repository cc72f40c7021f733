/*
 * Appliance is 0 and so the default; Software is 1.
 */
namespace VisionExchangeApp.Services.VisionExchangeAPI.Data
{
    public enum SystemType
    {
        Appliance, Software
    }
}
