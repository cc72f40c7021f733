/*
 * Holds a found device's name and IP address as two settable strings.
 */
namespace VisionExchangeApp.Models.Services.Discover {
	public class DiscoveredDevice {
		public string DeviceName {
			get;
			set;
		}
		public string IPAddress {
			get;
			set;
		}
	}

}
