/*
 * Describes a system's state, name, type, software version and remote conference mode, plus
 * settings for the meeting page. SystemInfo and MeetingPageSetting create their nested settings
 * when constructed. The chain down to the control bar flags is therefore non-null unless someone
 * replaces it. Every control bar button starts enabled.
 */
namespace VisionExchangeApp.Services.VisionExchangeAPI.Data {
	public class MeetingPageSetting {
		public MeetingControlBarSetting MeetingControlBarSetting {
			get;
			set;
		} = new MeetingControlBarSetting();

		public MeetingPageSetting() {

		}
	}

	/// <summary>
	/// Describes which button should be present on the meeting control bar.
	/// </summary>
	public class MeetingControlBarSetting {
		public bool EnableCallVideo {
			get;
			set;
		} = true;

		public bool EnableAddWhiteboard {
			get;
			set;
		} = true;

		public bool EnableShowParticipants {
			get;
			set;
		} = true;

		public bool EnableShowNotification {
			get;
			set;
		} = true;

		public bool EnableShutdown {
			get;
			set;
		} = true;

		public MeetingControlBarSetting() {

		}
	}

	public class SystemInfo {
		public SystemState State {
			get;
			set;
		}
		public string DeviceName {
			get;
			set;
		}
		public SystemType SystemType {
			get;
			set;
		}
		public string SoftwareVersion {
			get;
			set;
		}
		public RemoteConferenceMode RemoteConferenceMode {
			get;
			set;
		}
		public MeetingPageSetting MeetingPageSetting { get; set; } = new MeetingPageSetting();
	}

}
