/*
 * Implements the base class's protected hooks, each a direct call to an rtp_transmitter_* export
 * of the native library. The hooks for module-wide setup and shutdown do nothing. The native
 * handle is made in OnCreateRtpTransmitter and kept in _transmitter. OnDestroyRtpTransmitter
 * releases it and clears the field, so a later start builds a new handle.
 */
#region

using System;
using System.Runtime.InteropServices;
using Serilog;

#endregion

namespace VisionExchangeApp.Infrastractures.Rtp
{
    /// <summary>
    /// ネイティブRTPモジュール (librtp) を使うRTPトランスミッター
    /// </summary>
    /// <remarks>
    /// モジュールは最初の Start で読み込まれる (生成時には読み込まない)。
    /// </remarks>
    public class RtpTransmitter : RtpTransmitterBase, IRtpTransmitter
    {
        /// <summary>
        /// Library name for DllImport. The runtime resolves it to the platform file name, such as
        /// librtp.so on Android.
        /// </summary>
        private const string RtpLibrary = "rtp";

        /// <summary>
        /// ネイティブのトランスミッター (基底クラスは生成前のハンドルを Start に渡すため自分でも持つ)
        /// </summary>
        private IntPtr _transmitter = IntPtr.Zero;

        public RtpTransmitter(ILogger logger) : base(logger)
        {
        }

        /// <summary>
        /// モジュール全体の初期化は不要 (トランスミッターごとに生成する)
        /// </summary>
        protected override void OnInitializeRtpModule()
        {
        }

        protected override void OnShutdownRtpModule()
        {
        }

        protected override void OnCreateRtpTransmitter(ref IntPtr transmitter, ref RtpTransmitterCallbacks callbacks)
        {
            // Both the caller's ref and the field receive the handle, so later calls through
            // either reach the same native object.
            transmitter = _transmitter = rtp_transmitter_create(ref callbacks);
        }

        protected override void OnDestroyRtpTransmitter(IntPtr transmitter)
        {
            rtp_transmitter_destroy(transmitter);
            // Back to zero, so the check in OnStartRtpTransmitter sees that no handle exists.
            _transmitter = IntPtr.Zero;
        }

        protected override void OnStartRtpTransmitter(IntPtr transmitter, ref RtpTransmitterSetting setting)
        {
            // Start uses the field rather than the parameter. A zero field means there is no
            // handle yet, either on the first start or after destroy, so the base initialization
            // runs first. Only OnCreateRtpTransmitter sets the field to a nonzero value.
            if (_transmitter == IntPtr.Zero)
            {
                InitializeRtpTransmitterBase();
            }
            // A nonzero result is a native failure. The exception names the video RTP destination.
            if (rtp_transmitter_start(_transmitter, ref setting) != 0)
            {
                throw new InvalidOperationException($"RTP transmitter failed to start to {setting.Address}:{setting.VideoRtpPort}");
            }
        }

        protected override void OnStopRtpTransmitter(IntPtr transmitter)
        {
            rtp_transmitter_stop(transmitter);
        }

        protected override void OnUpdateRtpTransmitter(IntPtr transmitter, ref RtpTransmitterSetting setting)
        {
            rtp_transmitter_update(transmitter, ref setting);
        }

        protected override void OnPushEncodedVideoData(IntPtr transmitter, IntPtr dataAddress, int dataLength, ulong timestamp)
        {
            // With no format given, video is sent as H.264 Annex B, that is, NAL units delimited
            // by start codes.
            rtp_transmitter_push_video(transmitter, dataAddress, dataLength, timestamp, EncodedVideoDataFormat.H264AnnexB);
        }

        protected override void OnPushEncodedVideoDataWithFormat(IntPtr transmitter, IntPtr dataAddress, int dataLength, ulong timestamp, EncodedVideoDataFormat format)
        {
            rtp_transmitter_push_video(transmitter, dataAddress, dataLength, timestamp, format);
        }

        protected override void OnPushEncodedAudioData(IntPtr transmitter, IntPtr dataAddress, int dataLength, ulong timestamp)
        {
            rtp_transmitter_push_audio(transmitter, dataAddress, dataLength, timestamp);
        }

        /// <summary>
        /// Every export uses the C calling convention. Settings and callbacks are passed by
        /// reference, so the native side receives a pointer to the struct.
        /// </summary>
        [DllImport(RtpLibrary, CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr rtp_transmitter_create(ref RtpTransmitterCallbacks callbacks);

        [DllImport(RtpLibrary, CallingConvention = CallingConvention.Cdecl)]
        private static extern void rtp_transmitter_destroy(IntPtr transmitter);

        [DllImport(RtpLibrary, CallingConvention = CallingConvention.Cdecl)]
        private static extern int rtp_transmitter_start(IntPtr transmitter, ref RtpTransmitterSetting setting);

        [DllImport(RtpLibrary, CallingConvention = CallingConvention.Cdecl)]
        private static extern void rtp_transmitter_stop(IntPtr transmitter);

        [DllImport(RtpLibrary, CallingConvention = CallingConvention.Cdecl)]
        private static extern int rtp_transmitter_update(IntPtr transmitter, ref RtpTransmitterSetting setting);

        [DllImport(RtpLibrary, CallingConvention = CallingConvention.Cdecl)]
        private static extern int rtp_transmitter_push_video(IntPtr transmitter, IntPtr data, int length, ulong timestamp, EncodedVideoDataFormat format);

        [DllImport(RtpLibrary, CallingConvention = CallingConvention.Cdecl)]
        private static extern int rtp_transmitter_push_audio(IntPtr transmitter, IntPtr data, int length, ulong timestamp);
    }
}
