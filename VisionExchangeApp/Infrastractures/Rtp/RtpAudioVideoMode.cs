/*
 * Selects the media an RTP session carries: VideoOnly is 0, AudioOnly 1 and AudioVideo 2.
 */
namespace VisionExchangeApp.Infrastractures.Rtp
{
    /// <summary>
    /// RTPで送受信するメディア
    /// </summary>
    public enum RtpAudioVideoMode
    {
        VideoOnly = 0,
        AudioOnly,
        AudioVideo
    }
}
