/*
 * Bundles six delegate fields, named for encoded video and audio data, receive and transmit
 * information, media status and new credential requests; it has no StructLayout attribute and no
 * Arg pointer.
 */
namespace VisionExchangeApp.Infrastractures.Rtp
{
    public struct RtpReceiverCallbacks
    {
        public ReceiveEncodedVideoDataCallback ReceiveEncodedVideoData;
        public ReceiveEncodedAudioDataCallback ReceiveEncodedAudioData;
        public NotifyReceiveInformationCallback NotifyReceiveInformation;
        public NotifyTransmitInformationCallback NotifyTransmitInformation;
        public NotifyMediaStatusCallback NotifyMediaStatus;
        public RequestNewCredencialCallback RequestNewCredencial;
    }
}
