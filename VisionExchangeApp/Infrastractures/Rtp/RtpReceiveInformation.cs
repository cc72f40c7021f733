/*
 * Receive statistics laid out sequentially for native code: three ints, then two floats, in this
 * field order. ToString puts all five values on one log line.
 */
#region

using System.Runtime.InteropServices;

#endregion

namespace VisionExchangeApp.Infrastractures.Rtp
{
    /// <summary>
    /// RTP受信統計のスナップショット
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct RtpReceiveInformation
    {
        public int ReceiveRate;
        public int Rtt;
        public int Jitter;
        public float Loss;
        public float FrameRate;
        public override string ToString()
        {
            return string.Format("ReceiveRate:{0} Rtt:{1} Jitter:{2} Loss:{3} FrameRate:{4}", ReceiveRate, Rtt, Jitter, Loss, FrameRate);
        }
    }
}
