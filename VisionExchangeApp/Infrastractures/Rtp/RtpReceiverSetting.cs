/*
 * Receiver configuration laid out sequentially with 4-byte packing and ANSI strings, so Address is
 * an inline 50-character buffer, terminator included, and IsMulticast marshals as a 4-byte BOOL by
 * default.
 */
using System.Runtime.InteropServices;

namespace VisionExchangeApp.Infrastractures.Rtp
{
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 4)]
    public struct RtpReceiverSetting
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 50)]
        public string Address;
        public bool IsMulticast;
        public int MulticastVideoRtpPort;
        public int MulticastVideoRtcpPort;
        public int MulticastAudioRtpPort;
        public int MulticastAudioRtcpPort;
        public RtpAudioVideoMode AudioVideoMode;
        public RtpQosMode QosMode;
        public RtpLogLevel LogLevel;
        public int TestMode;
    }
}
