using System;

namespace VisionExchangeApp.Infrastractures.Rtp
{
    public class RtpTransmitterStateChangedEventArgs : EventArgs
    {
        /// <summary>
        /// The setter is private and no constructor is shown, so State keeps its default value.
        /// </summary>
        public RtpTransmitterStete State { get; private set; }
    }
}
