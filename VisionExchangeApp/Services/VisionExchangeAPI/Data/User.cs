/*
 * Holds a user's session data: access token, credential with its AuthType, name, permissions,
 * client version and type, id, session version and a string payload. The empty constructor sets
 * nothing, so reference members start null.
 */
using System;
using System.Collections.Generic;

namespace VisionExchangeApp.Services.VisionExchangeAPI.Data {

	public class User {
		public string AccessToken {
			get;
			set;
		}
		public string Credential {
			get;
			set;
		}
		public AuthType Type {
			get;
			set;
		}
		public string Name {
			get;
			set;
		}
		public List<UserPermission> UserPermissions {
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
		public string Id {
			get;
			set;
		}
		public string SessionVersion {
			get;
			set;
		}
		public Dictionary<string, string> Payload {
			get;
			set;
		}

		public User() {
		}

	}

}
