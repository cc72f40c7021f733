/*
 * StartTaskAsync and StopTaskAsync move a locked state field through its cycle and raise
 * StateChanged outside the lock. OpenSession and CloseSession build and tear down the per-session
 * objects kept in fields. Encoder events push frames into the transmitter under a second lock.
 * Transmitter requests for a new bit rate or an I-frame go back to the screen encoder, and changes
 * of screen size go to the device over RPC. A lost connection calls StopTaskAsync, which during
 * Starting only flags the start to give up.
 */
using System;
using System.Threading.Tasks;
using Serilog;
using VisionExchangeApp.Infrastractures.Rtp;
using VisionExchangeApp.Infrastructures.Codec;
using VisionExchangeApp.Infrastructures.Websocket;
using VisionExchangeApp.Models.Infrastructures.Codec;
using VisionExchangeApp.Services.Mirroring;

namespace VisionExchangeApp.Models.Services.Mirroring
{
    /// <summary>
    /// Mirrors the screen to the device: the session is agreed over the mirroring WebSocket
    /// (offer, update, close) and the encoded frames go out through the RTP transmitter. The
    /// per-session parts are made by the factories on each start, so building this service opens
    /// no socket and loads no native module.
    /// </summary>
    public class ScreenMirroringService : IScreenMirroringService
    {
        #region private fields

        /// <summary>
        /// The mirroring protocol this client speaks; sign-in refuses a device whose status
        /// reports a newer one.
        /// </summary>
        private const string MirroringProtocolVersion = "1.0";

        private readonly ILogger _logger;
        private readonly Func<IScreenEncoder> _screenEncoderFactory;
        private readonly Func<ISpeakerEncoder> _speakerEncoderFactory;
        private readonly Func<IRtpTransmitter> _transmitterFactory;
        private readonly Func<IWebsocketClient> _websocketClientFactory;

        /// <summary>
        /// Guards _state and _stopRequested. The states run Stopped, Starting, Started, Stopping,
        /// then back to Stopped; a failed or canceled start goes back to Stopped.
        /// </summary>
        private readonly object _stateLockObject = new object();
        private ScreenMirroringServiceState _state = ScreenMirroringServiceState.Stopped;
        private bool _stopRequested;

        /// <summary>
        /// Guards _transmitter, so that no frame is pushed while it is being stopped.
        /// </summary>
        private readonly object _transmitterLockObject = new object();
        private IRtpTransmitter _transmitter;

        private IScreenEncoder _screenEncoder;
        private ISpeakerEncoder _speakerEncoder;
        private MirroringRpcClient _rpcClient;
        private RtpSessionAnswer _answer;
        private VideoEncoderSetting _encoderSetting;
        private string _screenId;
        private string _speakerId;

        #endregion

        public ScreenMirroringService(ILogger logger,
                                      Func<IScreenEncoder> screenEncoderFactory,
                                      Func<ISpeakerEncoder> speakerEncoderFactory,
                                      Func<IRtpTransmitter> transmitterFactory,
                                      Func<IWebsocketClient> websocketClientFactory)
        {
            _logger = logger;
            _screenEncoderFactory = screenEncoderFactory;
            _speakerEncoderFactory = speakerEncoderFactory;
            _transmitterFactory = transmitterFactory;
            _websocketClientFactory = websocketClientFactory;
        }

        public event EventHandler StateChanged = delegate { };
        public event EventHandler<ScreenEncoderRateChangedEventArgs> EncoderRateChanged = delegate { };

        public string ProtocolVersion => MirroringProtocolVersion;

        public ScreenMirroringServiceState State
        {
            get { lock (_stateLockObject) { return _state; } }
        }

        /// <summary>
        /// Empty until an offer has been answered, and again once CloseSession clears the answer.
        /// </summary>
        public string GetServiceId() => _answer?.ServiceId ?? string.Empty;

        public string GetSessionId() => _answer?.SessionId ?? string.Empty;

        /// <summary>
        /// Applied on the next start to the newly made screen encoder. A null id leaves the
        /// encoder's own choice in place.
        /// </summary>
        public void SetScreen(string screenId) => _screenId = screenId;

        /// <summary>
        /// Applied on the next start when audio is used. A null id leaves the speaker encoder's own
        /// choice in place.
        /// </summary>
        public void SetSpeaker(string speakerId) => _speakerId = speakerId;

        /// <summary>
        /// Uses the session's speaker encoder when there is one. Otherwise it makes a fresh one
        /// from the factory just to ask, then drops it.
        /// </summary>
        public bool IsSoundDeviceExist() => (_speakerEncoder ?? _speakerEncoderFactory()).IsSpeakerExist();

        /// <summary>
        /// Returns Error without doing anything unless the state is Stopped.
        /// </summary>
        public async Task<ScreenMirroringResult> StartTaskAsync(MirroringServiceSetting setting)
        {
            // The check and the move to Starting happen under one lock, so two concurrent starts
            // cannot both pass. _stopRequested is cleared because it may still hold a request left
            // over from an earlier start.
            lock (_stateLockObject)
            {
                if (_state != ScreenMirroringServiceState.Stopped)
                {
                    _logger.Debug($"Invalid state {_state}");
                    return ScreenMirroringResult.Error;
                }
                _state = ScreenMirroringServiceState.Starting;
                _stopRequested = false;
            }
            // Raised outside the lock, so handlers that read State or call start or stop never run
            // while the lock is held.
            StateChanged(this, EventArgs.Empty);
            _logger.Information("Start mirroring");

            var result = ScreenMirroringResult.Success;
            try
            {
                // A new encoder for each start. It is stored at once, so CloseSession can stop it
                // even if the permission check or any later step fails.
                _screenEncoder = _screenEncoderFactory();
                if (_screenId != null)
                {
                    _screenEncoder.SetScreen(_screenId);
                }
                // A refusal gives Canceled, not Error, and still runs CloseSession below.
                if (!await _screenEncoder.CheckPermissionTaskAsync())
                {
                    _logger.Information("Screen capture permission was refused");
                    result = ScreenMirroringResult.Canceled;
                }
                else
                {
                    await OpenSession(setting);
                    var started = false;
                    // A stop may have been requested while OpenSession was awaiting, either by
                    // StopTaskAsync or by a lost connection. In that case Started is never set,
                    // and the finished session is torn down and reported as Canceled.
                    lock (_stateLockObject)
                    {
                        if (!_stopRequested)
                        {
                            _state = ScreenMirroringServiceState.Started;
                            started = true;
                        }
                    }
                    if (started)
                    {
                        _logger.Information("Mirroring started");
                        StateChanged(this, EventArgs.Empty);
                        // Only the success path returns here. Every other path falls through to
                        // CloseSession and Stopped.
                        return ScreenMirroringResult.Success;
                    }
                    _logger.Information("Mirroring was stopped while starting");
                    result = ScreenMirroringResult.Canceled;
                }
            }
            catch (Exception e)
            {
                _logger.Error(e, "Failed to start mirroring");
                result = ScreenMirroringResult.Error;
            }

            // Runs after a refusal, a cancellation or any exception, so a half-opened session
            // never stays alive. For example, if the offer fails, the RPC client is closed but no
            // CloseSession is sent, because no answer was stored.
            await CloseSession();
            SetState(ScreenMirroringServiceState.Stopped);
            return result;
        }

        /// <summary>
        /// Returns false without doing anything unless the state is Started; during Starting the
        /// start is asked to give up before it reports Started.
        /// </summary>
        public async Task<bool> StopTaskAsync()
        {
            lock (_stateLockObject)
            {
                // Returns false for Stopped, Starting and Stopping. In Starting it also sets
                // _stopRequested, which StartTaskAsync checks after OpenSession; the |= keeps an
                // earlier request set.
                if (_state != ScreenMirroringServiceState.Started)
                {
                    _logger.Debug($"Invalid state {_state}");
                    _stopRequested |= _state == ScreenMirroringServiceState.Starting;
                    return false;
                }
                // Stopping blocks a second stop, and a new start, until CloseSession has finished.
                _state = ScreenMirroringServiceState.Stopping;
            }
            StateChanged(this, EventArgs.Empty);
            _logger.Information("Stop mirroring");

            await CloseSession();
            SetState(ScreenMirroringServiceState.Stopped);
            _logger.Information("Mirroring stopped");
            return true;
        }

        #region private methods

        /// <summary>
        /// Connects and offers, then starts the transmitter and the encoders with the answer.
        /// </summary>
        private async Task OpenSession(MirroringServiceSetting setting)
        {
            // Made first because whether a speaker exists decides the offered mode. It is stored
            // before anything can fail, so CloseSession can release it.
            _speakerEncoder = _speakerEncoderFactory();
            var withAudio = _speakerEncoder.IsSpeakerExist();

            _rpcClient = new MirroringRpcClient(_websocketClientFactory(), _logger);
            // Attached before connecting, so a drop at any point in the start reaches
            // OnConnectionLost. Through StopTaskAsync, that flags the start to give up.
            _rpcClient.ConnectionClosed += OnConnectionLost;
            _rpcClient.ConnectionError += OnConnectionLost;
            await _rpcClient.Connect($"wss://{setting.IPAddress}:{setting.Port}/api/v1/mirroring", setting.AccessToken);

            // The transmitter setting and the audio check below use the answered mode, not the
            // offered one. They also take the ports, SSRCs, bit rate and frame rate from the
            // answer.
            _answer = await _rpcClient.Offer(new RtpSessionOffer
            {
                Name = setting.DeviceName,
                DeviceType = setting.DeviceType,
                Address = setting.IPAddress,
                AudioVideoMode = withAudio ? RtpAudioVideoMode.AudioVideo : RtpAudioVideoMode.VideoOnly,
                QosMode = RtpQosMode.None,
                AccessToken = setting.AccessToken
            });
            _logger.Information($"Mirroring session {_answer.SessionId} video {setting.IPAddress}:{_answer.VideoRtpPort} {_answer.BitRate}bps {_answer.FrameRate}fps");

            var transmitter = _transmitterFactory();
            // Stored under the lock before Start, so CloseSession finds and disposes the
            // transmitter even when Start throws.
            lock (_transmitterLockObject)
            {
                _transmitter = transmitter;
            }
            // Subscribed before Start, so requests raised as soon as the transmitter runs reach
            // the handlers.
            transmitter.UpdateBitRateRequested += OnUpdateBitRateRequested;
            transmitter.PublishIFrameRequested += OnPublishIFrameRequested;
            transmitter.Start(new RtpTransmitterSetting
            {
                Address = setting.IPAddress,
                BitRate = _answer.BitRate,
                VideoRtpPort = _answer.VideoRtpPort,
                VideoRtcpPort = _answer.VideoRtcpPort,
                VideoRtpSsrc = _answer.VideoRtpSsrc,
                AudioRtpPort = _answer.AudioRtpPort,
                AudioRtcpPort = _answer.AudioRtcpPort,
                AudioRtpSsrc = _answer.AudioRtpSsrc,
                CName = setting.DeviceName,
                AudioVideoMode = _answer.AudioVideoMode,
                QosMode = _answer.QosMode,
                LogLevel = RtpLogLevel.Warning
            });

            // _encoderSetting is the service's own copy, which OnUpdateBitRateRequested changes
            // later. The encoder gets a separate object with the same values.
            _encoderSetting = new VideoEncoderSetting { BitRate = _answer.BitRate, FrameRate = _answer.FrameRate, ForceUseSWCodec = setting.ForceSwCodec };
            // The handlers go on before the encoder starts, so the first frames and the first size
            // report are not missed.
            _screenEncoder.Encoded += OnVideoEncoded;
            _screenEncoder.ScreenStateChanged += OnScreenStateChanged;
            _screenEncoder.ScreenEncoderRateChanged += OnScreenEncoderRateChanged;
            await _screenEncoder.StartTaskAsync(new VideoEncoderSetting { BitRate = _encoderSetting.BitRate, FrameRate = _encoderSetting.FrameRate, ForceUseSWCodec = _encoderSetting.ForceUseSWCodec });

            // Audio starts only when a speaker exists and the answered mode is not VideoOnly. If
            // the answer is VideoOnly, the speaker encoder is made but never started.
            if (withAudio && _answer.AudioVideoMode != RtpAudioVideoMode.VideoOnly)
            {
                if (_speakerId != null)
                {
                    _speakerEncoder.SetSpeaker(_speakerId);
                }
                _speakerEncoder.Encoded += OnAudioEncoded;
                await _speakerEncoder.StartTaskAsync();
            }
        }

        /// <summary>
        /// Undoes whatever OpenSession got done, in reverse order; each step logs its failure and
        /// the next one still runs.
        /// </summary>
        private async Task CloseSession()
        {
            // Each field is read and cleared before any awaited step. Handlers that arrive during
            // teardown then find null and do nothing, and a new start sees no stale parts.
            var screenEncoder = _screenEncoder;
            var speakerEncoder = _speakerEncoder;
            var rpcClient = _rpcClient;
            var answer = _answer;
            IRtpTransmitter transmitter;
            // Clearing _transmitter under its lock waits for any push in progress, and drops every
            // later push, before Stop and Dispose run.
            lock (_transmitterLockObject)
            {
                transmitter = _transmitter;
                _transmitter = null;
            }
            _screenEncoder = null;
            _speakerEncoder = null;
            _rpcClient = null;
            _answer = null;

            // The encoders stop first so no more frames are produced, then the transmitter, then
            // the device session and the connection. Any part may be null, because a failed start
            // calls this at whatever point it reached.
            await Try("stop the speaker encoder", async () =>
            {
                if (speakerEncoder != null)
                {
                    speakerEncoder.Encoded -= OnAudioEncoded;
                    await speakerEncoder.StopTaskAsync();
                }
            });
            await Try("stop the screen encoder", async () =>
            {
                if (screenEncoder != null)
                {
                    screenEncoder.Encoded -= OnVideoEncoded;
                    screenEncoder.ScreenStateChanged -= OnScreenStateChanged;
                    screenEncoder.ScreenEncoderRateChanged -= OnScreenEncoderRateChanged;
                    await screenEncoder.StopTaskAsync();
                }
            });
            await Try("stop the transmitter", () =>
            {
                if (transmitter != null)
                {
                    transmitter.UpdateBitRateRequested -= OnUpdateBitRateRequested;
                    transmitter.PublishIFrameRequested -= OnPublishIFrameRequested;
                    transmitter.Stop();
                    transmitter.Dispose();
                }
                return Task.CompletedTask;
            });
            await Try("close the session", async () =>
            {
                if (rpcClient != null)
                {
                    // Detached before closing, so this service's own close does not come back
                    // through OnConnectionLost and call StopTaskAsync.
                    rpcClient.ConnectionClosed -= OnConnectionLost;
                    rpcClient.ConnectionError -= OnConnectionLost;
                    // CloseSession is sent only if an offer was answered; the connection is closed
                    // either way.
                    if (answer != null)
                    {
                        await rpcClient.CloseSession(answer.SessionId);
                    }
                    await rpcClient.Close();
                }
            });
        }

        /// <summary>
        /// Awaits one step and logs any exception as a warning instead of throwing, so one failure
        /// never skips the steps after it.
        /// </summary>
        private async Task Try(string what, Func<Task> step)
        {
            try
            {
                await step();
            }
            catch (Exception e)
            {
                _logger.Warning(e, $"Failed to {what}");
            }
        }

        /// <summary>
        /// StateChanged is raised after the lock is released, as in the start and stop methods.
        /// </summary>
        private void SetState(ScreenMirroringServiceState state)
        {
            lock (_stateLockObject)
            {
                _state = state;
            }
            _logger.Debug($"Mirroring state {state}");
            StateChanged(this, EventArgs.Empty);
        }

        #endregion

        #region event handlers

        private void OnVideoEncoded(object sender, VideoDataEncodedEventArgs e)
        {
            // The lock makes each push finish before CloseSession can take the transmitter. After
            // that _transmitter is null and frames are dropped.
            lock (_transmitterLockObject)
            {
                // The encoder's format value is cast straight to EncodedVideoDataFormat, so the
                // two enums must keep matching numbers.
                _transmitter?.PushEncodedVideoDataWithFormat(e.Buffer, e.BufferLength, e.Timestamp, (EncodedVideoDataFormat)e.Format);
            }
        }

        private void OnAudioEncoded(object sender, AudioDataEncodedEventArgs e)
        {
            lock (_transmitterLockObject)
            {
                _transmitter?.PushEncodedAudioData(e.Buffer, e.BufferLength, e.Timestamp);
            }
        }

        /// <summary>
        /// Sends the encoder's new picture size to the device.
        /// </summary>
        private async void OnScreenStateChanged(object sender, ScreenStateChangedEventArgs e)
        {
            // This is async void, and Try catches every failure, so no exception escapes. The RPC
            // client is read once, so a concurrent CloseSession cannot null it between the check
            // and the call.
            var rpcClient = _rpcClient;
            _logger.Information($"Mirroring screen size {e.Width}x{e.Height} {e.Rotation}");
            await Try("send the screen size", () => rpcClient?.Update(new RtpSessionUpdate { VideoWidth = e.Width, VideoHeight = e.Height }) ?? Task.CompletedTask);
        }

        private void OnUpdateBitRateRequested(object sender, RtpUpdateBitRateRequestedEventArgs e)
        {
            // Both fields are read once. After CloseSession they are null and the request is
            // ignored.
            var encoder = _screenEncoder;
            var current = _encoderSetting;
            if (encoder == null || current == null)
            {
                return;
            }
            // For example, with an answer of 4000000 bps at 30 fps, a request for 2000000 sets
            // _encoderSetting to 2000000. The encoder then gets a new 2000000 bps, 30 fps setting,
            // and that same object is reported in EncoderRateChanged.
            current.BitRate = e.BitRate;
            // A new object each time: the encoder compares the update with the setting it keeps.
            var setting = new VideoEncoderSetting { BitRate = current.BitRate, FrameRate = current.FrameRate, ForceUseSWCodec = current.ForceUseSWCodec };
            encoder.Update(setting);
            EncoderRateChanged(this, new ScreenEncoderRateChangedEventArgs { setting = setting });
        }

        private void OnPublishIFrameRequested(object sender, RtpPublishIFrameRequestedEventArgs e)
        {
            // _screenEncoder is null after CloseSession, so a late request is ignored.
            _screenEncoder?.PublishIFrame();
        }

        private void OnScreenEncoderRateChanged(object sender, ScreenEncoderRateChangedEventArgs e)
        {
            // Passes on the encoder's own rate changes, with the service as the sender.
            EncoderRateChanged(this, e);
        }

        /// <summary>
        /// The device closed the mirroring connection, or it failed: a running session stops.
        /// </summary>
        private void OnConnectionLost(object sender, EventArgs e)
        {
            _logger.Warning("Mirroring connection lost");
            // Not awaited: the handler returns at once while the stop runs. In Starting it only
            // sets _stopRequested, and in Stopped or Stopping it does nothing.
            StopTaskAsync();
        }

        #endregion
    }
}
