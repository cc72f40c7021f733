/*
 * Holds what a client supplies to connect to the service: id, IP address, name, passcode, user
 * token, client version and type, and a string payload. The file also defines the event args for a
 * closed connection and for a system state change. Every member starts at its default value.
 */
using System;
using System.Collections.Generic;

namespace VisionExchangeApp.Services.VisionExchangeAPI {

	public class VisionExchangeServiceConnectionInfo {
		public string Id {
			get;
			set;
		}
		public string IpAddress {
			get;
			set;
		}
		public string Name {
			get;
			set;
		}
		public string Passcode {
			get;
			set;
		}
		public string UserToken {
			get;
			set;
		}
		public string ClientVersion {
			get;
			set;
		}
		public string ClientType {
			get;
			set;
		}
		public Dictionary<string, string> Payload {
			get;
			set;
		}

		public VisionExchangeServiceConnectionInfo() {
		}
	}

	public class VisionExchangeServiceConnectionClosedEventArgs : System.EventArgs {
		public VisionExchangeServiceConnectionClosedMessageType Message {
			get;
			set;
		}

	}

	public class VisionExchangeServiceSystemStateChangedEventArg : EventArgs {
		public VisionExchangeApp.Services.VisionExchangeAPI.Data.SystemState Status {
			get;
			set;
		}
	}

}
