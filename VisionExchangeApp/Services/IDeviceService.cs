/*
 * Declares a contract that returns the device's model name as a string.
 */
namespace VisionExchangeApp.Services
{
	public interface IDeviceService
	{
		string GetDeviceModelName();
	}
}
