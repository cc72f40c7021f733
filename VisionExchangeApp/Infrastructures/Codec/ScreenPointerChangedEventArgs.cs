/*
 * Event data carrying the pointer's new X and Y coordinates.
 */
using System;

namespace VisionExchangeApp.Infrastructures.Codec
{
    public class ScreenPointerChangedEventArgs : EventArgs
    {
        public int X { get; set; }
        public int Y { get; set; }
    }
}
