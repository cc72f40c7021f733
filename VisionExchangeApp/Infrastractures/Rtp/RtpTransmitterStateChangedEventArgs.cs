using System;

namespace VisionExchangeApp.Infrastractures.Rtp
{
    public class RtpTransmitterStateChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Nothing sets State, so it keeps its default value.
        /// </summary>
        public RtpTransmitterStete State { get; private set; }
    }
}
