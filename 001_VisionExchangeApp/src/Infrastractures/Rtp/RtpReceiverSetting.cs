using System.Runtime.InteropServices;

namespace VisionExchangeApp.Infrastractures.Rtp
{
    /// <summary>
    /// Marshalled in field order as ANSI with 4-byte packing, so fields must keep their order and
    /// size.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 4)]
    public struct RtpReceiverSetting
    {
        /// <summary>
        /// Copied inline as a fixed 50-character buffer, so longer addresses are truncated when
        /// marshalled.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 50)]
        public string Address;
        /// <summary>
        /// A bool marshals as a 4-byte value by default inside a struct.
        /// </summary>
        bool IsMulticast;
        int MulticastVideoRtpPort;
        int MulticastVideoRtcpPort;
        int MulticastAudioRtpPort;
        int MulticastAudioRtcpPort;
        RtpAudioVideoMode AudioVideoMode;
        RtpQosMode QosMode;
        public RtpLogLevel LogLevel;
        public int TestMode;
    }
}
