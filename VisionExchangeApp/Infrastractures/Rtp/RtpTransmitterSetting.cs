/*
 * Transmitter configuration laid out sequentially with 4-byte packing and ANSI strings; remote
 * ports and SSRCs per medium come first, then local ports, then mode, QoS, log level and test
 * mode.
 */
using System.Runtime.InteropServices;

namespace VisionExchangeApp.Infrastractures.Rtp
{
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 4)]
    public struct RtpTransmitterSetting
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 50)]
        public string Address;
        public int BitRate;
        public bool IsMulticast;
        public int VideoRtpPort;
        public int VideoRtcpPort;
        public int VideoRtpSsrc;
        public int AudioRtpPort;
        public int AudioRtcpPort;
        public int AudioRtpSsrc;
        public int LocalVideoRtpPort;
        public int LocalVideoRtcpPort;
        public int LocalAudioRtpPort;
        public int LocalAudioRtcpPort;
        /// <summary>
        /// Inline 64-character buffer; with the terminator, at most 63 characters survive
        /// marshalling.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string CName;
        public RtpAudioVideoMode AudioVideoMode;
        public RtpQosMode QosMode;
        public RtpLogLevel LogLevel;
        public int TestMode;
    }
}
