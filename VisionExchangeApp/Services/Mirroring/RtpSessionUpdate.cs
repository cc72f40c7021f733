/*
 * Carries a new video width and height for an RTP session.
 */
namespace VisionExchangeApp.Services.Mirroring
{
    public class RtpSessionUpdate
    {
        public int VideoWidth { get; set; }
        public int VideoHeight { get; set; }
    }
}
