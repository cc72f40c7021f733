using Android.OS;

namespace VisionExchangeApp.Services
{
    /// <summary>
    /// The phone's model name.
    /// </summary>
    public class DeviceService : IDeviceService
    {
        public string GetDeviceModelName()
        {
            return Build.Model;
        }
    }
}
