/*
 * Pixel formats for video input; ARGB is the only member.
 */
namespace VisionExchangeApp.Models.Infrastructures.Codec
{
    public enum VideoPixelFormat
    {
        ARGB
    }
}
