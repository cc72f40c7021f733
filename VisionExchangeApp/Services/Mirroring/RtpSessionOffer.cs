/*
 * Holds an RTP session offer: a name, device type and address, the video width and height, the
 * audio/video and QoS modes, and an access token.
 */
using VisionExchangeApp.Infrastractures.Rtp;

namespace VisionExchangeApp.Services.Mirroring
{
    public class RtpSessionOffer
    {
        public string Name { get; set; }
        public string DeviceType { get; set; }
        public string Address { get; set; }
        public int VideoWidth { get; set; }
        public int VideoHeight { get; set; }
        public RtpAudioVideoMode AudioVideoMode { get; set; }
        public RtpQosMode QosMode { get; set; }
        public string AccessToken { get; set; }
    }
}
