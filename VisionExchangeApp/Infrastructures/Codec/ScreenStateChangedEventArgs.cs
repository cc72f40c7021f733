/*
 * Event data carrying the screen's new width and height, and its ScreenRotationState.
 */
using System;

namespace VisionExchangeApp.Infrastructures.Codec
{
    public class ScreenStateChangedEventArgs : EventArgs
    {
        public int Width { get; set; }
        public int Height { get; set; }
        public ScreenRotationState Rotation { get; set; }
    }
}
