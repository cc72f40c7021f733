/*
 * Defines an RTP sender of encoded audio and video. It is started with a setting, fed encoded data
 * with timestamps, updated while it runs, then stopped and disposed. Its events report state
 * changes, received media and statistics. They also carry requests from the transport for a new
 * bit rate, an I-frame or a credential.
 */
#region

using System;

#endregion

namespace VisionExchangeApp.Infrastractures.Rtp
{
    /// <summary>
    /// RTPトランスミッター
    /// </summary>
    public interface IRtpTransmitter : IDisposable
    {
        event EventHandler<RtpTransmitterStateChangedEventArgs> StateChanged;
        event EventHandler<RtpEncodedDataReceivedEventArgs> EncodedVideoDataReceived;
        event EventHandler<RtpEncodedDataReceivedEventArgs> EncodedAudioDataReceived;
        event EventHandler<RtpUpdateBitRateRequestedEventArgs> UpdateBitRateRequested;
        event EventHandler<RtpPublishIFrameRequestedEventArgs> PublishIFrameRequested;
        event EventHandler<RtpReceiveInformationNotifiedEventArgs> ReceiveInformationNotified;
        event EventHandler<RtpTransmitInformationNotifiedEventArgs> TransmitInformationNotified;
        event EventHandler<RtpMediaStatusNotifiedEventArgs> MediaStatusNotified;
        event EventHandler<RtpNewCredencialRequestedEventArgs> NewCredencialRequested;

        void Start(RtpTransmitterSetting setting);
        void Stop();
        void Update(RtpTransmitterSetting setting);
        /// <summary>
        /// The IntPtr overloads take a buffer and its length in bytes; the byte[] overloads send
        /// the whole array. Without a format, the implementation picks one: RtpTransmitter uses
        /// H.264 Annex B.
        /// </summary>
        void PushEncodedVideoData(IntPtr buffer, int bufferLength, ulong timestamp);
        void PushEncodedVideoData(byte[] data, ulong timestamp);
        void PushEncodedVideoDataWithFormat(IntPtr buffer, int bufferLength, ulong timestamp, EncodedVideoDataFormat format);
        void PushEncodedAudioData(IntPtr buffer, int bufferLength, ulong timestamp);
        void PushEncodedAudioData(byte[] data, ulong timestamp);
    }
}
