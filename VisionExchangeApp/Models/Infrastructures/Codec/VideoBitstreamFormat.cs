/*
 * Numbered from 1, so the default value 0 matches no member.
 */
namespace VisionExchangeApp.Models.Infrastructures.Codec
{
    public enum VideoBitstreamFormat
    {
        H264AnnexB = 1,
        H264AnnexBWithoutSpsPpsRepeat = 2,
        H264Avcc = 3
    }
}
