/*
 * Data holders for a meeting: its Id, the Content items it holds, and the Panels that each show
 * one Content on the screen given by ScreenId. Nothing here fills the lists, so ContentList and
 * PanelList start null until they are set.
 */
using System;
using System.Collections.Generic;

namespace VisionExchangeApp.Services.VisionExchangeAPI.Data {

	public class Meeting {
		public string Id {
			get;
			set;
		}
		public List<Content> ContentList {
			get;
			set;
		}
		public List<Panel> PanelList {
			get;
			set;
		} = null;

		public Meeting() {
		}

	}

	public class Content {
		public string Id {
			get;
			set;
		}
		public string Type {
			get;
			set;
		}
		public string ServiceId {
			get;
			set;
		}
		public string SessionId {
			get;
			set;
		}
		public string BoardId {
			get;
			set;
		}
		public string Name {
			get;
			set;
		}
		public string ThumbnailDataType {
			get;
			set;
		}
		public string ThumbnailData {
			get;
			set;
		}


		public Content() {
		}
	}

	/// <summary>
	/// IsGroupStreamingPresentation and IsV2oIPPresentation both start false unless set.
	/// </summary>
	public class Panel {
		public string Id {
			get;
			set;
		}
		public Content Content {
			get;
			set;
		}
		public bool IsFullScreen {
			get;
			set;
		}
		public int ScreenId {
			get;
			set;
		}
		public bool IsGroupStreamingPresentation {
			get;
			set;
		} = false;
		public bool IsV2oIPPresentation {
			get;
			set;
		} = false;

		public Panel() {
		}
	}

}
