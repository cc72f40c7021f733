#region

using System;
using System.Runtime.InteropServices;
using Serilog;

#endregion

namespace VisionExchangeApp.Infrastractures.Rtp
{
    /// <summary>
    /// RTPトランスミッター基底クラス
    /// </summary>
    public abstract class RtpTransmitterBase : IRtpTransmitter
    {
        #region variables

        /// <summary>
        /// RTPモジュールの参照カウント
        /// </summary>
        private static volatile int _refCount;

        /// <summary>
        /// 参照カウントの排他
        /// </summary>
        private static readonly object _refCountLock = new object();

        /// <summary>
        /// このインスタンスが参照カウントを持っているか
        /// </summary>
        private bool _referenced = false;

        /// <summary>
        /// 解放済みか
        /// </summary>
        private bool                _disposed = false;

        /// <summary>
        /// コールバック郡
        /// </summary>
        private RtpTransmitterCallbacks _callbacks;

        /// <summary>
        /// ロガー
        /// </summary>
        private ILogger _logger;

        #endregion

        #region events

        /// <summary>
        /// 状態が変更された際に通知されるイベント
        /// </summary>
        public event EventHandler<RtpTransmitterStateChangedEventArgs> StateChanged = (e, v) => { };

        /// <summary>
        /// エンコードされたビデオデータが受信された際に通知されるイベント
        /// </summary>
        public event EventHandler<RtpEncodedDataReceivedEventArgs> EncodedVideoDataReceived = (e, v) => { };

        /// <summary>
        /// エンコードされたオーディオデータが受信された際に通知されるイベント
        /// </summary>
        public event EventHandler<RtpEncodedDataReceivedEventArgs> EncodedAudioDataReceived = (e, v) => { };

        /// <summary>
        /// ビットレートの更新が必要なとき通知されるイベント
        /// </summary>
        public event EventHandler<RtpUpdateBitRateRequestedEventArgs>   UpdateBitRateRequested = (e, v) => { };

        /// <summary>
        /// Iフレームの送出が必要な時に通知されるイベント
        /// </summary>
        public event EventHandler<RtpPublishIFrameRequestedEventArgs>   PublishIFrameRequested = (e, v) => { };

        /// <summary>
        /// 受信情報が得られたとき通知されるイベント
        /// </summary>
        public event EventHandler<RtpReceiveInformationNotifiedEventArgs>   ReceiveInformationNotified = (e, v) => { };

        /// <summary>
        /// 送信情報が得られたとき通知されるイベント
        /// </summary>
        public event EventHandler<RtpTransmitInformationNotifiedEventArgs>  TransmitInformationNotified = (e, v) => { };

        /// <summary>
        /// メディア状態が変更されたとき通知されるイベント
        /// </summary>
        public event EventHandler<RtpMediaStatusNotifiedEventArgs>  MediaStatusNotified = (e, v) => { };

        /// <summary>
        /// 新しくクレデンシャルが必要になったとき通知されるイベント
        /// </summary>
        public event EventHandler<RtpNewCredencialRequestedEventArgs>   NewCredencialRequested = (e, v) => { };
        #endregion

        #region methods

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="logger"></param>
        protected RtpTransmitterBase(ILogger logger = null)
        {
            // A null logger turns off all logging, because every log call uses ?.
            _logger = logger;
        }

        /// <summary>
        /// 初期化
        /// </summary>
        protected void InitializeRtpTransmitterBase()
        {
            // _refCount is static, so every instance of every derived class shares one native
            // module. Only the first instance initializes it, and Dispose shuts it down when the
            // count falls back to zero. Each instance must call this method exactly once before it
            // is disposed; Dispose decrements the count only for an instance that took it.
            lock (_refCountLock)
            {
                if (_refCount == 0)
                {
                    OnInitializeRtpModule();
                }

                _refCount++;
                _referenced = true;
            }

            // The callbacks are kept in a field so their delegates stay reachable for as long as
            // this object lives. The native side calls them after OnCreateRtpTransmitter has
            // returned.
            _callbacks = new RtpTransmitterCallbacks
            {
                NotifyMediaStatus       = OnNotifyMediaStatus,
                RequestUpdateBitRate    = OnRequestUpdateBitRate,
                NotifyReceiveInformation = OnNotifyReceiveInformation,
                NotifyTransmitInformation = OnNotifyTransmissionInformation,
                RequestNewCredencial    = OnRequestNewCredencial,
                RequestPublishIFrame    = OnRequestPublishIFrame,
            };

            _logger?.Debug("RtpTransmitter create");
            // _handler is filled in by the derived class through ref. Start, Update and every push
            // method pass it on without checking it for zero.
            OnCreateRtpTransmitter(ref _handler, ref _callbacks);
            _logger?.Debug("RtpTransmitter created");
        }

        /// <summary>
        /// デストラクタ
        /// </summary>
        ~RtpTransmitterBase()
        {
            // When Dispose is not called, the stream is stopped and the module reference is
            // released here, on the finalizer thread.
            Dispose(false);
        }

        /// <summary>
        /// Dispose
        /// </summary>
        public void Dispose()
        {
            Dispose(true);

            // _disposed already guards against a second run. This call only stops the finalizer
            // from running after an explicit Dispose.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Dispose
        /// </summary>
        /// <param name="disposing"></param>
        private void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                }

                // The stream is stopped only if Start completed; the transmitter is destroyed
                // whether or not it was started.
                if (_handler != IntPtr.Zero && _transmitterStarted)
                {
                    OnStopRtpTransmitter(_handler);
                    _transmitterStarted = false;
                }
                if (_handler != IntPtr.Zero)
                {
                    OnDestroyRtpTransmitter(_handler);
                    _handler = IntPtr.Zero;
                }

                // The count is released whether or not the stream was ever started.
                lock (_refCountLock)
                {
                    if (_referenced)
                    {
                        _refCount--;
                        _referenced = false;

                        if (_refCount == 0)
                        {
                            OnShutdownRtpModule();
                        }
                    }
                }

                _disposed = true;
            }
        }

        /// <summary>
        /// 配信開始
        /// </summary>
        /// <param name="setting">配信設定</param>
        public void Start(RtpTransmitterSetting setting)
        {
            _logger?.Debug("RtpTransmitter start");
            OnStartRtpTransmitter(_handler, ref setting);
            // The flag is set only after the native start returns. If it throws, Stop and Dispose
            // will not stop this stream.
            _transmitterStarted = true;
            _logger?.Debug("RtpTransmitter started");
        }

        /// <summary>
        /// 配信終了
        /// </summary>
        public void Stop()
        {
            if (_handler != IntPtr.Zero && _transmitterStarted)
            {
                _logger?.Debug("RtpTransmitter stop");
                // Stop does not clear _handler, so Start can be called again on the same handle.
                OnStopRtpTransmitter(_handler);
                _transmitterStarted = false;
                _logger?.Debug("RtpTransmitter stopped");
            }
        }

        /// <summary>
        /// 配信設定を更新
        /// </summary>
        /// <param name="setting">配信設定</param>
        public void Update(RtpTransmitterSetting setting)
        {
            OnUpdateRtpTransmitter(_handler, ref setting);
        }

        /// <summary>
        /// エンコードされたビデオデータを配信する
        /// </summary>
        /// <param name="buffer">バッファのポインタ</param>
        /// <param name="bufferLength">バッファサイズ</param>
        /// <param name="timestamp">タイムスタンプ</param>
        public void PushEncodedVideoData(IntPtr buffer, int bufferLength, ulong timestamp)
        {
            // The caller's memory is copied twice: into a managed array here, then into a new
            // unmanaged block in the byte[] overload. For example, bufferLength 1500 gives a
            // 1500-byte array and a 1500-byte native block. The audio overload instead passes the
            // caller's pointer straight through.
            var data = new byte[bufferLength];
            Marshal.Copy(buffer, data, 0, bufferLength);
            PushEncodedVideoData(data, timestamp);
        }

        public void PushEncodedVideoDataWithFormat(IntPtr buffer, int bufferLength, ulong timestamp, EncodedVideoDataFormat format)
        {
            // The caller's pointer and length go through without a copy, so the caller keeps
            // ownership of the buffer.
            OnPushEncodedVideoDataWithFormat(_handler, buffer, bufferLength, timestamp, format);
        }

        /// <summary>
        /// エンコードされたビデオデータを配信する
        /// </summary>
        /// <param name="data">バッファ</param>
        /// <param name="timestamp">タイムスタンプ</param>
        public void PushEncodedVideoData(byte[] data, ulong timestamp)
        {
            // Marshal.SizeOf<byte>() is 1, so this allocates exactly data.Length bytes. A null
            // data throws here, before any native call.
            var ptr = Marshal.AllocHGlobal(Marshal.SizeOf<byte>() * data.Length);
            Marshal.Copy(data, 0, ptr, data.Length);

            OnPushEncodedVideoData(_handler, ptr, data.Length, timestamp);
            // The block is freed as soon as the push returns, so the derived class must not keep
            // dataAddress after OnPushEncodedVideoData returns.
            Marshal.FreeHGlobal(ptr);
        }

        /// <summary>
        /// エンコードされたオーディオデータを配信する
        /// </summary>
        /// <param name="buffer">バッファのポインタ</param>
        /// <param name="bufferLength">バッファサイズ</param>
        /// <param name="timestamp">タイムスタンプ</param>
        public void PushEncodedAudioData(IntPtr buffer, int bufferLength, ulong timestamp)
        {
            // No copy is made here. The caller's buffer must stay valid for the whole call.
            OnPushEncodedAudioData(_handler, buffer, bufferLength, timestamp);
        }

        /// <summary>
        /// エンコードされたオーディオデータを配信する
        /// </summary>
        /// <param name="data">バッファ</param>
        /// <param name="timestamp">タイムスタンプ</param>
        public void PushEncodedAudioData(byte[] data, ulong timestamp)
        {
            // As with video, this block belongs to this method and is freed right after the push
            // returns.
            var ptr = Marshal.AllocHGlobal(Marshal.SizeOf<byte>() * data.Length);
            Marshal.Copy(data, 0, ptr, data.Length);

            OnPushEncodedAudioData(_handler, ptr, data.Length, timestamp);
            Marshal.FreeHGlobal(ptr);
        }
        #endregion

        #region callbacks

        /// <summary>
        /// Iフレームが要求された際のコールバック
        /// </summary>
        /// <param name="arg">ユーザーが要求の際に設定した任意の情報(未実装)</param>
        private void OnRequestPublishIFrame(IntPtr arg)
        {
            _logger?.Debug("RtpTransmitter request I frame event");
            // Every event starts with an empty handler and is raised synchronously on the thread
            // that made the callback. Handlers therefore run inside the native call.
            PublishIFrameRequested(this, new RtpPublishIFrameRequestedEventArgs());
        }

        /// <summary>
        /// クレデンシャルが必要になった際のコールバック
        /// </summary>
        /// <param name="ssrc">クレデンシャルを要求したSSRC</param>
        /// <param name="credential">RTPヘッダ拡張情報</param>
        /// <param name="arg">ユーザーが要求の際に設定した任意の情報(未実装)</param>
        private void OnRequestNewCredencial(int ssrc, ref RtpCredencial credential, IntPtr arg)
        {
            _logger?.Debug($"RtpTransmitter request new credential {ssrc}");
            // This method never assigns the ref credential. Handlers get the value through the
            // event args only.
            NewCredencialRequested(this, new RtpNewCredencialRequestedEventArgs{Credential = credential});
        }

        /// <summary>
        /// 受信したエンコードビデオデータを受け取ったときのコールバック
        /// </summary>
        /// <param name="buffer">受信したデータのポインタ</param>
        /// <param name="bufferSize">受信したデータのサイズ</param>
        /// <param name="timestamp">受信したデータのタイムスタンプ</param>
        /// <param name="arg">ユーザーが要求の際に設定した任意の情報(未実装)</param>
        private void OnReceiveEncodedVideoData(IntPtr buffer, int bufferSize, ulong timestamp, IntPtr arg)
        {
            EncodedVideoDataReceived(this, new RtpEncodedDataReceivedEventArgs{Data = buffer, Size = bufferSize, Timestamp = timestamp});
        }

        /// <summary>
        /// 受信したエンコードオーディオデータを受け取ったときのコールバック
        /// </summary>
        /// <param name="buffer">受信したデータのポインタ</param>
        /// <param name="bufferSize">受信したデータのサイズ</param>
        /// <param name="timestamp">受信したデータのタイムスタンプ</param>
        /// <param name="arg">ユーザーが要求の際に設定した任意の情報(未実装)</param>
        private void OnReceiveEncodedAudioData(IntPtr buffer, int bufferSize, ulong timestamp, IntPtr arg)
        {
            EncodedAudioDataReceived(this, new RtpEncodedDataReceivedEventArgs {Data = buffer, Size = bufferSize, Timestamp = timestamp});
        }

        /// <summary>
        /// 送信情報が得られた際のコールバック
        /// </summary>
        /// <param name="info">送信情報</param>
        /// <param name="arg">ユーザーが要求の際に設定した任意の情報(未実装)</param>
        private void OnNotifyTransmissionInformation(ref RtpTransmitInformation info, IntPtr arg)
        {
            _logger?.Debug("RtpTransmitter transmit info (" + info + ")");
            TransmitInformationNotified(this, new RtpTransmitInformationNotifiedEventArgs{Information = info});
        }

        /// <summary>
        /// 受信情報が得られた際のコールバック
        /// </summary>
        /// <param name="info">受信情報</param>
        /// <param name="arg">ユーザーが要求の際に設定した任意の情報(未実装)</param>
        private void OnNotifyReceiveInformation(ref RtpReceiveInformation info, IntPtr arg)
        {
            _logger?.Debug("RtpTransmitter receive info (" + info + ")");
            ReceiveInformationNotified(this, new RtpReceiveInformationNotifiedEventArgs{Information = info});
        }

        /// <summary>
        /// ビットレートの更新が必要になった場合のコールバック
        /// </summary>
        /// <param name="bitRate">ビットレート</param>
        /// <param name="arg">ユーザーが要求の際に設定した任意の情報(未実装)</param>
        private void OnRequestUpdateBitRate(int bitRate, IntPtr arg)
        {
            _logger?.Debug($"RtpTransmitter request update bitrate {bitRate}");
            UpdateBitRateRequested(this, new RtpUpdateBitRateRequestedEventArgs{BitRate = bitRate});
        }

        /// <summary>
        /// メディア状態が変更された場合のコールバック
        /// </summary>
        /// <param name="mediaStatus">メディア状態</param>
        /// <param name="arg">ユーザーが要求の際に設定した任意の情報(未実装)</param>
        private void OnNotifyMediaStatus(RtpMediaStatus mediaStatus, IntPtr arg)
        {
            _logger?.Debug($"RtpTransmitter media status {mediaStatus}");
            MediaStatusNotified(this, new RtpMediaStatusNotifiedEventArgs{Status = mediaStatus});
        }

        #endregion

        #region abstract methods

        /// <summary>
        /// RTPモジュール初期化
        /// </summary>
        protected abstract void OnInitializeRtpModule();

        /// <summary>
        /// RTPモジュール終了処理
        /// </summary>
        protected abstract void OnShutdownRtpModule();

        /// <summary>
        /// RTPトランスミッター生成
        /// </summary>
        /// <param name="transmitter">トランスミッター</param>
        /// <param name="callbacks">コールバック</param>
        protected abstract void OnCreateRtpTransmitter(ref IntPtr transmitter, ref RtpTransmitterCallbacks callbacks);

        /// <summary>
        /// RTPトランスミッター破棄
        /// </summary>
        /// <param name="transmitter">トランスミッター</param>
        protected abstract void OnDestroyRtpTransmitter(IntPtr transmitter);

        /// <summary>
        /// RTPトランスミッター配信開始
        /// </summary>
        /// <param name="transmitter">トランスミッター</param>
        /// <param name="setting">配信設定</param>
        protected abstract void OnStartRtpTransmitter(IntPtr transmitter, ref RtpTransmitterSetting setting);

        /// <summary>
        /// RTPトランスミッター配信終了
        /// </summary>
        /// <param name="transmitter">トランスミッター</param>
        protected abstract void OnStopRtpTransmitter(IntPtr transmitter);

        /// <summary>
        /// RTPトランスミッターエンコードビデオデータ配信
        /// </summary>
        /// <param name="transmitter">トランスミッター</param>
        /// <param name="dataAddress">データバッファポインタ</param>
        /// <param name="dataLength">データバッファサイズ</param>
        /// <param name="timestamp">タイムスタンプ</param>
        protected abstract void OnPushEncodedVideoData(IntPtr transmitter, IntPtr dataAddress, int dataLength, ulong timestamp);
        /// <summary>
        /// Receives the caller's own pointer from PushEncodedVideoDataWithFormat, not a buffer
        /// owned by this class.
        /// </summary>
        protected abstract void OnPushEncodedVideoDataWithFormat(IntPtr transmitter, IntPtr dataAddress, int dataLength,
            ulong timestamp, EncodedVideoDataFormat format);

        /// <summary>
        /// RTPトランスミッターエンコードオーディオデータ配信
        /// </summary>
        /// <param name="transmitter">トランスミッター</param>
        /// <param name="dataAddress">データバッファポインタ</param>
        /// <param name="dataLength">データバッファサイズ</param>
        /// <param name="timestamp">タイムスタンプ</param>
        protected abstract void OnPushEncodedAudioData(IntPtr transmitter, IntPtr dataAddress, int dataLength, ulong timestamp);

        /// <summary>
        /// RTPトランスミッター配信設定更新
        /// </summary>
        /// <param name="transmitter">トランスミッター</param>
        /// <param name="setting">配信設定</param>
        protected abstract void OnUpdateRtpTransmitter(IntPtr transmitter, ref RtpTransmitterSetting setting);

        #endregion

        //トランスミッターハンドラ
        private IntPtr _handler = IntPtr.Zero;

        //配信開始したか
        private bool _transmitterStarted;
    }
}
