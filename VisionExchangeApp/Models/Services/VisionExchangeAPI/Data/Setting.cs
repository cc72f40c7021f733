/*
 * Stores the app's settings, with a most-recent-first IP history capped at ten entries.
 * Newtonsoft.Json skips SupportsHWAcceleration because of JsonIgnore. InsertIntoList treats
 * entries as the same when the text before the first space matches, so a repeat moves to the front
 * instead of being added twice. WindowSize and Event sit beside it as plain data holders.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace VisionExchangeApp.Models.Services.VisionExchangeAPI.Data {


	public class Setting {


		/// <summary>
		/// Strings start empty and the history starts as an empty list, so callers can use them
		/// without null checks; WinSize is not set and stays at width and height zero.
		/// </summary>
		public Setting() {
			this.AuthenticationTokenEnabled = false;
			this.DomainLoginMode = false;
			this.HardwareAccelerationEnabled = true;
			this.UserAuthenticationToken = "";
			this.MirroringEnabled = false;
			this.MirroringOption = "";
			this.IPAddressHistory = new List<string>();
			this.DisclaimerAccepted = false;
			this.EndUserLicenseAgreementAccepted = false;
			this.SupportsHWAcceleration = false;
			this.LastIPAddress = "";
			this.LastVersionUsed = "";
		}

		public bool AuthenticationTokenEnabled {
			get;
			set;
		}

		public bool DomainLoginMode {
			get;
			set;
		}

		public bool HardwareAccelerationEnabled {
			get;
			set;
		}

		public bool MirroringEnabled {
			get;
			set;
		}

		public string MirroringOption {
			get;
			set;
		}

		public List<string> IPAddressHistory {
			get;
			set;
		}

		public bool DisclaimerAccepted {
			get;
			set;
		}

		public bool EndUserLicenseAgreementAccepted {
			get;
			set;
		}

		public string LastPasscode { get; set; } = "";

		public string LastIPAddress {
			get;
			set;
		}

		public string LastVersionUsed {
			get;
			set;
		}

		public WindowSize WinSize {
			get;
			set;
		}

		public string Url { get; set; } = "";

		public string UserAuthenticationToken {
			get;
			set;
		}

		[JsonIgnore]
		public bool SupportsHWAcceleration {
			get;
			set;
		}

		/// <summary>
		/// For example, with history ["hostA Room", "hostB"], inserting "hostB Lab" removes "hostB"
		/// and gives ["hostB Lab", "hostA Room"]; a null item throws at Split.
		/// </summary>
		public void InsertIntoList(string item) {

			var parts = item.Split(' ');

			var search = new IPSearch(parts[0]);

			// FindIndex removes only the first entry whose key matches.
			var index = this.IPAddressHistory.FindIndex(0, search.StartsWith);
			if(index >= 0) {
				this.IPAddressHistory.RemoveAt(index);
			}

			this.IPAddressHistory.Insert(0, item);

			// if total count is greater than 10, remove the last one in the list
			if(this.IPAddressHistory.Count > 10) {
				this.IPAddressHistory.RemoveAt(10); // everything from 0 to 9 is ok
			}
		}

		/// <summary>
		/// Wraps the key so that StartsWith can be passed to FindIndex as a predicate; it compares
		/// the whole first token, ordinal and case-sensitive, not a prefix.
		/// </summary>
		public class IPSearch {

			private string _ip;

			public IPSearch(string ip) {
				_ip = ip;
			}

			public bool StartsWith(string item) {
				return item.Split(' ')[0].Equals(_ip, StringComparison.Ordinal);
			}
		}

	};

	public struct WindowSize {

		public float width;
		public float height;

		public WindowSize(float width, float height) {
			this.width = width;
			this.height = height;
		}
	}

	public class Event {
		public string Name {
			get;
			set;
		}
		public string LastModify {
			get;
			set;
		}
		public string Id {
			get;
			set;
		}
		public string PropertyName {
			get;
			set;
		}
	}

}
