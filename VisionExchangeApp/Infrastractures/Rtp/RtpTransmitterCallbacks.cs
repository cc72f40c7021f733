/*
 * Sequential, 4-byte-packed set of six delegates, for bit-rate, I-frame, status and credential
 * requests, with Arg placed last; native code calls marshalled delegates as function pointers, so
 * they must stay referenced.
 */
using System;
using System.Runtime.InteropServices;

namespace VisionExchangeApp.Infrastractures.Rtp
{
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct RtpTransmitterCallbacks
    {
        public RequestUpdateBitRateCallback RequestUpdateBitRate;
        public RequestPublishIFrameCallback RequestPublishIFrame;
        public NotifyReceiveInformationCallback NotifyReceiveInformation;
        public NotifyTransmitInformationCallback NotifyTransmitInformation;
        public NotifyMediaStatusCallback NotifyMediaStatus;
        public RequestNewCredencialCallback RequestNewCredencial;        
        public IntPtr Arg;
    }
}
