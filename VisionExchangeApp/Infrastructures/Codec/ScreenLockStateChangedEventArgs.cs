/*
 * Event data carrying the screen's new ScreenLockState value.
 */
using System;

namespace VisionExchangeApp.Infrastructures.Codec
{
    public class ScreenLockStateChangedEventArgs : EventArgs
    {
        public ScreenLockState LockState { get; set; }
    }
}
