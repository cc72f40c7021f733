/*
 * Event data carrying the new VideoEncoderSetting under the lowercase property name setting.
 */
using System;
using VisionExchangeApp.Models.Infrastructures.Codec;

namespace VisionExchangeApp.Infrastructures.Codec
{
    public class ScreenEncoderRateChangedEventArgs : EventArgs
    {
        public VideoEncoderSetting setting { get; set; }
    }
}
