/*
 * Holds one snapshot of RTP transmit statistics as plain value fields, with a one-line text form.
 */
namespace VisionExchangeApp.Infrastractures.Rtp
{
    public struct RtpTransmitInformation
    {
        public int SendRate;
        /// <summary>
        /// The text form labels this field FacParityRate.
        /// </summary>
        public int FecPacityRate;
        public int ArqRetryRate;
        public int ArqTargetRate;
        public int Rtt;
        public float Loss;
        public float NetworkLoss;
        public float SendLoss;
        public float FrameRate;
        /// <summary>
        /// Prints all nine fields as name:value pairs separated by spaces, in declaration order.
        /// </summary>
        public override string ToString()
        {
            return string.Format("SendRate:{0} FacParityRate:{1} ArqRetryRate:{2} ArqTargetRate:{3} Rtt:{4} Loss:{5} NetworkLoss:{6} SendLoss:{7} FrameRate:{8}", SendRate, FecPacityRate, ArqRetryRate, ArqTargetRate, Rtt, Loss, NetworkLoss, SendLoss, FrameRate);
        }
    }
}
