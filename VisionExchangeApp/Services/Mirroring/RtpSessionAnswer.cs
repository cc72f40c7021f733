/*
 * Holds an RTP session answer: service and session ids, a name, and separate RTP port, RTCP port
 * and SSRC values for video and audio. It also holds the audio/video mode, the QoS mode, and the
 * frame rate and bit rate.
 */
using VisionExchangeApp.Infrastractures.Rtp;

namespace VisionExchangeApp.Services.Mirroring
{
    public class RtpSessionAnswer
    {

        public string ServiceId { get; set; }
        public string SessionId { get; set; }
        public string Name { get; set; }
        public int VideoRtcpPort { get; set; }
        public int VideoRtpPort { get; set; }
        public int VideoRtpSsrc { get; set; }
        public int AudioRtcpPort { get; set; }
        public int AudioRtpPort { get; set; }
        public int AudioRtpSsrc { get; set; }
        public RtpAudioVideoMode AudioVideoMode { get; set; }
        public RtpQosMode QosMode { get; set; }
        public int FrameRate { get; set; }
        public int BitRate { get; set; }
    }
}
