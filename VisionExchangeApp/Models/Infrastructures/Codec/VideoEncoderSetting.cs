/*
 * Bit rate, frame rate and software-codec choice handed to a video encoder when it starts or is
 * updated.
 */
namespace VisionExchangeApp.Models.Infrastructures.Codec
{
    /// <summary>
    /// ビデオエンコーダーの設定
    /// </summary>
    public class VideoEncoderSetting
    {
        public int BitRate { get; set; }
        public int FrameRate { get; set; }
        public bool ForceUseSWCodec { get; set; }
    }
}
