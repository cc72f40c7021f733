namespace VisionExchangeApp.Infrastractures.Rtp
{
    /// <summary>
    /// エンコードビデオデータの形式 (値は VideoBitstreamFormat と同じ)
    /// </summary>
    public enum EncodedVideoDataFormat
    {
        H264AnnexB = 1,
        H264AnnexBWithoutSpsPpsRepeat = 2,
        H264Avcc = 3
    }
}
