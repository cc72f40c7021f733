/*
 * Carries only the mirroring service's protocol version, as a string.
 */
namespace VisionExchangeApp.Services.VisionExchangeAPI.Data {
	public class MirroringServiceStatus {
		public string ProtocolVersion {
			get;
			set;
		}
	}

}
