/*
 * Event data carrying the screen's new ScreenPowerState value.
 */
using System;

namespace VisionExchangeApp.Infrastructures.Codec
{
    public class ScreenPowerStateChangedEventArgs : EventArgs
    {
        public ScreenPowerState PowerState { get; set; }
    }
}
