/*
 * Captures the device screen through a MediaProjection and encodes it as H.264 with a MediaCodec
 * running in asynchronous callback mode. CheckPermissionTaskAsync must obtain the projection
 * first. StartTaskAsync then sizes the capture, builds the codec and creates a virtual display
 * that mirrors the screen into a ScreenCapture, which feeds the codec's input surface. Each
 * encoded output buffer is copied into a blocking queue. A single background loop drains that
 * queue, stamps each chunk with a 90 kHz timestamp and raises Encoded with a pinned pointer. One
 * semaphore serializes start, stop, rotation rebuilds, setting updates, keyframe requests and
 * output-buffer handling.
 */
using System;
using System.Collections.Concurrent;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Android.Hardware.Display;
using Android.Media;
using Android.Media.Projection;
using Android.OS;
using Android.Util;
using Java.Interop;
using Java.Lang;
using VisionExchangeApp.Infrastructures.Messenger;
using VisionExchangeApp.Models.Infrastructures.Codec;
using Plugin.CurrentActivity;
using Serilog;
using Serilog.Events;

namespace VisionExchangeApp.Infrastructures.Codec
{
    public class ScreenEncoder : MediaCodec.Callback, IScreenEncoder, IVideoEncoder
    {
        private readonly ILogger _logger;
        private VideoEncoderSetting _setting;

        public event EventHandler<ScreenStateChangedEventArgs> ScreenStateChanged = (e, o) => { };
        public event EventHandler<ScreenPointerChangedEventArgs> ScreenPointerChanged = (e, o) => { };
        public event EventHandler<ScreenLockStateChangedEventArgs> ScreenLockStateChanged = (e, o) => { };
        public event EventHandler<ScreenPowerStateChangedEventArgs> ScreenPowerStateChanged = (e, o) => { };
        public event EventHandler<ScreenEncoderRateChangedEventArgs> ScreenEncoderRateChanged = (e, o) => { };

        public event EventHandler<VideoDataEncodedEventArgs> Encoded = (e, o) => { };
        public ScreenEncoder(ILogger logger)
        {
            _logger = logger;
        }


        #region MediaProjection
        private MediaProjection _mediaProjection;
        private VirtualDisplay _virtualDisplay;
        private MediaCodec _codec;
        private ScreenCapture _screenCapture;
        private FormsMessenger _messenger = new FormsMessenger();
        /// <summary>
        /// Set either by the capture-intent result or by the activity stopping, which releases the
        /// blocked wait in CheckPermissionTaskAsync.
        /// </summary>
        private ManualResetEvent _screenCaptureResultArrived = new ManualResetEvent(false);
        /// <summary>
        /// Initial and maximum count are both 1, so only one holder runs at a time. The codec
        /// output callback also awaits it, so output is deferred while a start, stop or rotation
        /// rebuild holds it.
        /// </summary>
        private SemaphoreSlim _semaphore = new SemaphoreSlim(1, 1);

        private bool _screenMetricsInitialized;
        private int _width;
        private int _height;
        private int _density;
        private int _encodedWidth;
        private int _encodedHeight;

        /// <summary>
        /// Loads metrics from the current activity on first read. The stored values are already
        /// scaled to the size limits and rounded down to even numbers.
        /// </summary>
        private int Width { get { if (!_screenMetricsInitialized) InitializeScreenMetrics(); return _width; } set { _width = value; } }
        private int Height { get { if (!_screenMetricsInitialized) InitializeScreenMetrics(); return _height; } set { _height = value; } }
        private int Density { get { if (!_screenMetricsInitialized) InitializeScreenMetrics(); return _density; } set { _density = value; } }
        /// <summary>
        /// Reads the raw fields without triggering initialization. A square screen counts as
        /// landscape.
        /// </summary>
        private bool IsLandscape { get { return _width >= _height; } }
        /// <summary>
        /// Until BuildAvcEncoder caches a size, the long side becomes the width. For example, a
        /// 1080x1920 portrait capture encodes as 1920x1080. Once cached, the value holds until
        /// StopTaskAsync zeroes it, so a rebuild after rotation keeps the same encode size.
        /// </summary>
        private int EncodeWidth { get { if (_encodedWidth == 0) { if (!_screenMetricsInitialized) InitializeScreenMetrics(); return IsLandscape ? _width : _height; } else { return _encodedWidth; } } }
        private int EncodeHeight { get { if (_encodedHeight == 0) { if (!_screenMetricsInitialized) InitializeScreenMetrics(); return IsLandscape ? _height : _width; } else { return _encodedHeight; } } }
        /// <summary>
        /// True for portrait metrics. It is passed to ScreenCapture and makes NotifyScreenState
        /// report a 90-degree rotation.
        /// </summary>
        private bool TiltToEncode { get { return !IsLandscape; } }

        /// <summary>
        /// Running 90 kHz timestamp plus the leftover fraction, in units of 1/100000 tick, carried
        /// from one frame to the next. Both are reset, together with the nanosecond baseline, on
        /// every start.
        /// </summary>
        private ulong _timeStamp90KHz = 0;
        private ulong _timeStamp90KHzRemnant = 0;
        private long _beforeNanoTime = 0;
        private Task _encodedDataTaskExecutor;

        /// <summary>
        /// Caps for the long and short capture sides, enforced through CalcEncodeScreenLimitRatio.
        /// </summary>
        private const int LongSideMaxPixels = 1920;
        private const int ShortSideMaxPixels = 1200;

        private void InitializeScreenMetrics()
        {
            InitializeScreenMetrics(CrossCurrentActivity.Current.Activity);
        }

        /// <summary>
        /// Marks the metrics initialized, so the lazy properties stop reloading them from the
        /// activity.
        /// </summary>
        private void InitializeScreenMetrics(Android.App.Activity activity)
        {
            this.UpdateScreenMetrics(activity);
            _screenMetricsInitialized = true;
        }

        private void UpdateScreenMetrics(Android.App.Activity activity)
        {
            var metrics = new DisplayMetrics();
            var windowManager = activity.GetSystemService(Android.Content.Context.WindowService).JavaCast<Android.Views.IWindowManager>();
            windowManager.DefaultDisplay.GetRealMetrics(metrics);
            UpdateScreenMetrics(metrics.WidthPixels, metrics.HeightPixels, metrics.Density);
        }
        /// <summary>
        /// Divides both sides by the limit ratio and rounds each down to an even number. For
        /// example, a 1440x3040 portrait screen gives a ratio of 3040/1920 = 1.583. Height becomes
        /// 1920, and width becomes 909.5, which truncates to 909 and rounds down to 908. Density is
        /// truncated to an int.
        /// </summary>
        private void UpdateScreenMetrics(int widthPixels, int heightPixels, float density)
        {
            var ratio = CalcEncodeScreenLimitRatio(widthPixels, heightPixels);
            // Shifting right then left clears the lowest bit, which keeps each dimension even.
            _height = ((int)(heightPixels / ratio)) >> 1 << 1;
            _width  = ((int)(widthPixels / ratio)) >> 1 << 1;
            _density = (int)density;

            _logger.Debug("Encoding screen size height={0} width={1} density={2}", _height, _width, _density);
        }

        /// <summary>
        /// Picks the larger of the two side ratios so that neither side exceeds its cap and the
        /// aspect ratio is kept. For example, 2560x1600 gives 1.333 for both sides, which scales it
        /// to 1920x1200. Screens already within both caps return 1.0, so nothing is upscaled.
        /// </summary>
        private double CalcEncodeScreenLimitRatio(int width, int height)
        {
            var isPortrait = height >= width;
            var longSidePixels = isPortrait ? height : width;
            var shortSidePixels = isPortrait ? width : height;
            var longSideRatio = (double)longSidePixels / LongSideMaxPixels;
            var shortSideRatio = (double)shortSidePixels / ShortSideMaxPixels;

            if (longSideRatio <= 1.0 && shortSideRatio <= 1.0)
            {
                return 1.0;
            }

            return longSideRatio >= shortSideRatio ? longSideRatio : shortSideRatio;
        }

        /// <summary>
        /// Multiplies before dividing to keep integer precision; for example, 2,000,000 becomes
        /// 1,200,000. Inputs must stay below int.MaxValue / 6 for the product to fit.
        /// </summary>
        private int ConvertBitRateForMediaCodec(int bitrate)
        {
            // Chrome Remote Desktop の計算式から 1.2掛けのままだと高すぎるので 0.6を掛けた値を利用する
            return bitrate * 6 / 10;
        }

        /// <summary>
        /// Returns true at once if a projection is already held. Otherwise it launches the system
        /// capture intent and blocks a pool thread until OnScreenCaptureIntentResult or an activity
        /// stop sets the event. It returns true only if a projection was created. Both
        /// subscriptions are removed in finally on every path.
        /// </summary>
        public async Task<bool> CheckPermissionTaskAsync()
        {
            var activity = CrossCurrentActivity.Current.Activity;
            await _semaphore.WaitAsync();
            try
            {
                _messenger.Subscribe<ScreenCaptureIntentMessage>(this, OnScreenCaptureIntentResult);
                _messenger.Subscribe<DroidLifeCycleNotify>(this, OnDroidLifeCycleNotify);
                if (_mediaProjection != null) return true;
                // Clears any earlier signal so the wait below cannot end before this request's
                // result arrives.
                _screenCaptureResultArrived.Reset();

                //PermissionGrant...
                var mediaProjectionManager = (MediaProjectionManager)activity.GetSystemService(Android.Content.Context.MediaProjectionService);
                activity.StartActivityForResult(mediaProjectionManager.CreateScreenCaptureIntent(), 0);

                //PermissionGrant...WaitForm
                await Task.Factory.StartNew(() => { _screenCaptureResultArrived.WaitOne(); });

                //PermissionGrant...Catch
                if (_mediaProjection == null)
                {
                    // A null projection here means the user cancelled or the activity stopped
                    // before a result arrived.
                    return false;
                }
                _logger.Debug("MediaProjection result arrived");

                //Success
                return true;
            }
            finally
            {
                _messenger.Unsubscribe<ScreenCaptureIntentMessage>(this);
                _messenger.Unsubscribe<DroidLifeCycleNotify>(this);
                _semaphore.Release();
            }
        }

        /// <summary>
        /// Depends on a projection from CheckPermissionTaskAsync, because the virtual display is
        /// created from it. The queue and drain loop start first so that codec output has somewhere
        /// to go. Then come metrics, codec, capture, virtual display and the timestamp baseline.
        /// The codec starts last, followed by the ScreenStateChanged notification.
        /// </summary>
        public async Task StartTaskAsync(VideoEncoderSetting setting)
        {
            _logger.Debug("Start Screen Encoder bitrate={0} framerate={1}", setting.BitRate, setting.FrameRate);
            var activity = CrossCurrentActivity.Current.Activity;

            await _semaphore.WaitAsync();
            try
            {
                _logger.Debug("_semaphore.WaitAsync");

                // Encoded DataTaskExecutor
                if(_encodedDataQueue != null)
                {
                    // Completing the previous queue lets an earlier drain loop leave its wait.
                    // That loop holds its own reference and disposes the queue itself.
                    _encodedDataQueue.CompleteAdding();
                    _encodedDataQueue = null;
                }
                _encodedDataQueue = new BlockingCollection<byte[]>();
                // Must be true before the loop task starts, or EncodedDataTaskLoop would exit
                // immediately.
                _encodedDataTransmitLoopRunning = true;
                _encodedDataTaskExecutor = Task.Factory.StartNew(this.EncodedDataTaskLoop);

                // ScreenOrientationChanged
                _messenger.Subscribe<ScreenConfiguration>(this, OnScreenConfigurationChanged);

                // Determine the width, height and density to record
                InitializeScreenMetrics(activity);

                _setting = setting;
                // BuildAvcEncoder reads _setting, so the assignment above has to come first.
                _codec = BuildAvcEncoder();

                _screenCapture = new ScreenCapture(_logger);
                // The codec's input surface is handed to ScreenCapture, and the virtual display
                // renders into ScreenCapture's own InputSurface. Frames therefore flow from
                // display to ScreenCapture to encoder.
                await _screenCapture.StartTaskAsync(_codec.CreateInputSurface(), Width, Height, TiltToEncode, _setting.FrameRate);
                _virtualDisplay = _mediaProjection.CreateVirtualDisplay("CaptureScreen", Width, Height, Density, (Android.Views.DisplayFlags)VirtualDisplayFlags.AutoMirror, _screenCapture.InputSurface, null, null);

                _timeStamp90KHz = 0;
                _timeStamp90KHzRemnant = 0;
                // Baseline for the first frame's elapsed time in InvokeTransmitEncodedData.
                _beforeNanoTime = JavaSystem.NanoTime();

                _codec.Start();

                NotifyScreenState();
                _logger.Debug("Screen Encoder start has completed");
            }
            finally
            {
                _semaphore.Release();
            }
        }
        /// <summary>
        /// In the tilted case, width and height are swapped back for receivers. For example, a
        /// 1920x1080 encode from a portrait screen is reported as Width 1080, Height 1920 and
        /// Rotated90Degrees.
        /// </summary>
        private void NotifyScreenState()
        {
            if (TiltToEncode)
            {
                ScreenStateChanged?.Invoke(this, new ScreenStateChangedEventArgs { Width = EncodeHeight, Height = EncodeWidth, Rotation = ScreenRotationState.Rotated90Degrees });
            }
            else
            {
                ScreenStateChanged?.Invoke(this, new ScreenStateChangedEventArgs { Width = EncodeWidth, Height = EncodeHeight, Rotation = ScreenRotationState.Normal });

            }
        }

        /// <summary>
        /// Configures H.264 at the encode size with the converted bitrate, a fixed 30 fps, surface
        /// input, a keyframe every 2 seconds and CBR. It uses the platform default encoder unless
        /// the settings force the named software codec. The callback is registered before Configure
        /// so the codec runs in asynchronous mode.
        /// </summary>
        private MediaCodec BuildAvcEncoder()
        {
            var mimeType = "video/avc";
            ConfirmEncoderCapabilities(mimeType);
            MediaFormat mediaFormat = MediaFormat.CreateVideoFormat(mimeType, EncodeWidth, EncodeHeight);
            mediaFormat.SetInteger(MediaFormat.KeyBitRate, ConvertBitRateForMediaCodec(_setting.BitRate));
            mediaFormat.SetInteger(MediaFormat.KeyFrameRate, 30);
            mediaFormat.SetInteger(MediaFormat.KeyColorFormat, (int)Android.Media.MediaCodecCapabilities.Formatsurface);
            mediaFormat.SetInteger(MediaFormat.KeyIFrameInterval, 2);
            mediaFormat.SetInteger(MediaFormat.KeyBitrateMode, (int)BitrateMode.Cbr);

            MediaCodec codec;
            if (!_setting.ForceUseSWCodec && ScreenEncoderSetting.CanUseDefaultCodec)
            {
                _logger.Information("CreateEncoderByType: {0}", mimeType);
                codec = MediaCodec.CreateEncoderByType(mimeType);
                _logger.Information("Created Encoder: {0}", codec.CodecInfo.Name);

                // Only this specific codec name gets the baseline profile and level 4.1.
                if (codec.CodecInfo.Name == "OMX.qcom.video.encoder.avc")
                {
                    _logger.Information("Update Profile: baseline, Level: 4.1");

                    mediaFormat.SetInteger(MediaFormat.KeyProfile, (int)MediaCodecProfileType.Avcprofilebaseline);
                    mediaFormat.SetInteger(MediaFormat.KeyLevel, (int)MediaCodecProfileLevel.Avclevel41);

                    MediaCodecInfo.CodecCapabilities encoderCapabilities = codec.CodecInfo.GetCapabilitiesForType(mimeType);
                    if (encoderCapabilities.EncoderCapabilities.IsBitrateModeSupported(BitrateMode.Cbr))
                    {
                        mediaFormat.SetInteger(MediaFormat.KeyBitrateMode, (int)BitrateMode.Vbr);
                    }
                }
            }
            else
            {
                _logger.Information("CreateByCodecName: {0}", ScreenEncoderSetting.SwCodecName);
                codec = MediaCodec.CreateByCodecName(ScreenEncoderSetting.SwCodecName);
            }

            codec.SetCallback(this);
            codec.Configure(mediaFormat, null, null, MediaCodecConfigFlags.Encode);

            // From here on, EncodeWidth and EncodeHeight return these cached values until
            // StopTaskAsync resets them.
            _encodedWidth = EncodeWidth;
            _encodedHeight = EncodeHeight;

            return codec;
        }

        /// <summary>
        /// Only logs details for every encoder that supports the MIME type: surface input, CBR/VBR
        /// support, alignment, size ranges, and whether the encode size is supported at 30 fps.
        /// Nothing in it affects which codec is chosen.
        /// </summary>
        private void ConfirmEncoderCapabilities(string mimeType)
        {
            // 利用可能なコーデックを抽出する
            var mediaCodecList = new MediaCodecList(MediaCodecListKind.AllCodecs);
            var codecInfos = mediaCodecList.GetCodecInfos();

            foreach (var codecInfo in codecInfos)
            {
                if (!codecInfo.IsEncoder) continue;

                var supportedTypes = codecInfo.GetSupportedTypes();
                foreach (var supportedType in supportedTypes)
                {
                    // The comparison ignores case.
                    if (string.Compare(supportedType, mimeType, true) != 0) continue;
                    var codecCapabilities = codecInfo.GetCapabilitiesForType(supportedType);

                    bool supportsSurface = false;
                    foreach (var format in codecCapabilities.ColorFormats)
                    {
                        // Becomes true if any listed color format is the surface format.
                        supportsSurface |= format == (int)MediaCodecCapabilities.Formatsurface;
                    }

                    _logger.Debug("Encoder Name={0} Type={1} FormatSurface={2} Cbr={3} Vbr={4}"
                        , codecInfo.Name
                        , supportedType
                        , supportsSurface
                        , codecCapabilities.EncoderCapabilities.IsBitrateModeSupported(BitrateMode.Cbr)
                        , codecCapabilities.EncoderCapabilities.IsBitrateModeSupported(BitrateMode.Vbr)
                    );
                    _logger.Debug("Encoder Name={0} Align=w:{1}:h:{2} Range=w:{3}-{4}:h:{5}-{6}"
                        , codecInfo.Name
                        , codecCapabilities.VideoCapabilities.WidthAlignment
                        , codecCapabilities.VideoCapabilities.HeightAlignment
                        , (int)codecCapabilities.VideoCapabilities.SupportedHeights.Lower
                        , (int)codecCapabilities.VideoCapabilities.SupportedHeights.Upper
                        , (int)codecCapabilities.VideoCapabilities.SupportedWidths.Lower
                        , (int)codecCapabilities.VideoCapabilities.SupportedWidths.Upper
                        );
                    _logger.Debug("Encoder Name={0} Support:w:{1}:h:{2}:f:30={3}",
                        codecInfo.Name, EncodeWidth, EncodeHeight, 
                        codecCapabilities.VideoCapabilities.AreSizeAndRateSupported(EncodeWidth, EncodeHeight, 30));
                }
            }
        }

        /// <summary>
        /// Because this handler is async void and nothing awaits it, exceptions are caught and
        /// logged here. It rescales the metrics, releases the old virtual display and codec, and
        /// builds a new codec. It then retargets ScreenCapture to the new input surface, recreates
        /// the display at the new size, restarts the codec and reports the state. The queue and
        /// drain loop carry on unchanged.
        /// </summary>
        private async void OnScreenConfigurationChanged(object sender, ScreenConfiguration newConfig)
        {
            _logger.Debug("OnScreenConfigurationChanged={0} Height={1} Width={2} Density={3}", 
                newConfig.Orientation, newConfig.HeightPixels, newConfig.WidthPixels, newConfig.Density);
            await _semaphore.WaitAsync();
            try
            {
                UpdateScreenMetrics(newConfig.WidthPixels, newConfig.HeightPixels, newConfig.Density);
                _virtualDisplay.Release();
                _codec.Stop();
                _codec.Release();
                _codec = BuildAvcEncoder();

                await _screenCapture.UpdateTaskAsync(_codec.CreateInputSurface(), Width, Height, TiltToEncode);
                _virtualDisplay = _mediaProjection.CreateVirtualDisplay("CaptureScreen", Width, Height, Density, (Android.Views.DisplayFlags)VirtualDisplayFlags.AutoMirror, _screenCapture.InputSurface, null, null);
                _logger.Debug("roation={0}",_virtualDisplay.Display.Rotation);

                _codec.Start();

                NotifyScreenState();
                _logger.Debug("UpdateRotation has completed");
            }
            catch (System.Exception ex)
            {
                _logger.Error("UpdateRotation Error ({0})", ex.Message);
            }
            finally
            {
                _semaphore.Release();
            }

        }


        /// <summary>
        /// Any result other than Canceled creates the projection from the result code and the
        /// permission intent. The event is set in every case so the permission wait ends.
        /// </summary>
        private void OnScreenCaptureIntentResult(object sender, ScreenCaptureIntentMessage message)
        {
            if (message.Result != Android.App.Result.Canceled)
            {
                var activity = CrossCurrentActivity.Current.Activity;
                var mediaProjectionManager = (MediaProjectionManager)activity.GetSystemService(Android.Content.Context.MediaProjectionService);
                _mediaProjection = mediaProjectionManager.GetMediaProjection((int)message.Result, message.Permission);
            }
            _screenCaptureResultArrived.Set();
        }
        /// <summary>
        /// An activity stop also ends the permission wait, with the projection still null, so the
        /// check returns false.
        /// </summary>
        private void OnDroidLifeCycleNotify(object sender, DroidLifeCycleNotify message)
        {
            if (message.State == DroidLifeCycleState.ActivityStopped)
            {
                _screenCaptureResultArrived.Set();
            }
        }

        /// <summary>
        /// Completes the queue and clears the loop flag so the drain loop ends, then stops
        /// listening for rotation. It releases capture, codec, virtual display and projection.
        /// Because the projection is dropped, a later start needs CheckPermissionTaskAsync again.
        /// The cached encode size is zeroed so the next build recomputes it.
        /// </summary>
        public async Task StopTaskAsync()
        {
            _logger.Debug("Stop Screen Encoder");
            await _semaphore.WaitAsync();
            try
            {
                if (_encodedDataQueue != null)
                {
                    _encodedDataQueue.CompleteAdding();
                    _encodedDataQueue = null;
                }
                _encodedDataTransmitLoopRunning = false;

                _messenger.Unsubscribe<ScreenConfiguration>(this);
                if (_screenCapture != null)
                {
                    _screenCapture.Stop();
                }
                if (_codec != null)
                {
                    _codec.Stop();
                    _codec.Release();
                    _codec = null;
                }
                if (_virtualDisplay != null)
                {
                    _virtualDisplay.Release();
                    _virtualDisplay = null;
                }
                if (_mediaProjection != null)
                {
                    _mediaProjection.Stop();
                    _mediaProjection = null;
                }

                _encodedWidth = 0;
                _encodedHeight = 0;
            }
            finally
            {
                _semaphore.Release();
            }
        }

        #endregion

        #region IVideoEncoder
        /// <summary>
        /// Needs _setting from StartTaskAsync. The unchanged-settings check runs before the
        /// semaphore is taken. Frame rate reaches ScreenCapture only when positive. Bitrate is
        /// changed on the running codec with the same 0.6 conversion, and an IllegalStateException
        /// from the codec is logged rather than thrown.
        /// </summary>
        public async void Update(VideoEncoderSetting setting)
        {
            if (_setting.BitRate == setting.BitRate && _setting.FrameRate == setting.FrameRate)
                return;
            _logger.Debug("Update Screen Encoder bitrate={0} framerate={1}", setting.BitRate, setting.FrameRate);
            await _semaphore.WaitAsync();
            try
            {
                _setting.BitRate = setting.BitRate;
                _setting.FrameRate = setting.FrameRate;
                if (_screenCapture != null && setting.FrameRate > 0)
                {
                    _screenCapture.Update(setting.FrameRate);
                }
                if (_codec != null)
                {
                    var param = new Bundle();
                    param.PutInt(MediaCodec.ParameterKeyVideoBitrate, ConvertBitRateForMediaCodec(_setting.BitRate));
                    try
                    {
                        _codec.SetParameters(param);
                    }
                    catch (IllegalStateException e)
                    {
                        _logger.Warning("Failed to update encoder parameters (" + e.Message + ")");
                    }
                }
            }
            finally
            {
                _semaphore.Release();
            }
        }
        /// <summary>
        /// Asks the running codec for a sync frame through the request-sync parameter. It does
        /// nothing if no codec exists.
        /// </summary>
        public async void PublishIFrame()
        {
            await _semaphore.WaitAsync();
            try
            {
                if (_codec != null)
                {
                    var param = new Bundle();
                    param.PutInt(MediaCodec.ParameterKeyRequestSync, 0);
                    try
                    {
                        _codec.SetParameters(param);
                    }
                    catch (IllegalStateException e)
                    {
                        _logger.Warning("Failed to request encoder keyframe (" + e.Message + ")");
                    }
                }
            }
            finally
            {
                _semaphore.Release();
            }
        }
        #endregion


        #region MediaCodec.Callback
        public override void OnError(MediaCodec codec, MediaCodec.CodecException e)
        {
            _logger.Error(e, "MediaCodec error");
        }

        public override void OnInputBufferAvailable(MediaCodec codec, int index)
        {

        }

        /// <summary>
        /// Copies the valid region of the output buffer into a managed array, queues it for the
        /// drain loop and releases the buffer without rendering. Waiting on the semaphore keeps
        /// this from touching a codec that is being stopped or rebuilt.
        /// </summary>
        public override async void OnOutputBufferAvailable(MediaCodec codec, int index, MediaCodec.BufferInfo info)
        {
            await _semaphore.WaitAsync();
            try
            {
                if (info.Flags != 0)
                {
                    _logger.Debug($"MediaCodecBufferFlags = {info.Flags}");
                    if (_logger.IsEnabled(LogEventLevel.Debug))
                    {
                        // Only a flags value of exactly KeyFrame, with no other bits set, dumps
                        // the codec-specific data at debug level.
                        if (info.Flags == MediaCodecBufferFlags.KeyFrame)
                        {
                            var format = codec.GetOutputFormat(index);
                            var csd0 = format.GetByteBuffer("csd-0");
                            var csd1 = format.GetByteBuffer("csd-1");

                            _logger.Debug($"GetOutputFormat {format}");
                            DumpByteBuffer("csd-0", csd0);
                            DumpByteBuffer("csd-1", csd1);
                        }
                    }
                }

                // The presentation time of every output buffer is passed to ScreenCapture.
                _screenCapture.ReportEncodedFramePresentationTime(info.PresentationTimeUs);

                Java.Nio.ByteBuffer buffer;
                try
                {
                    buffer = codec.GetOutputBuffer(index);
                }
                catch (IllegalStateException e)
                {
                    _logger.Warning("Failed to get output buffer from codec (" + e.Message + ")");
                    return;
                }
                // Bounds the buffer to [Offset, Offset + Size), so Remaining equals info.Size for
                // the copy below.
                buffer.Position(info.Offset);
                buffer.Limit(info.Offset + info.Size);

                byte[] data = new byte[buffer.Remaining()];
                buffer.Get(data);
                _encodedDataQueue.Add(data);

                try
                {
                    codec.ReleaseOutputBuffer(index, false);
                }
                catch (IllegalStateException e)
                {
                    _logger.Warning("Failed to release output buffer from codec (" + e.Message + ")");
                    return;
                }
            }
            finally
            {
                _semaphore.Release();
            }
        }

        // マルチスレッドから WebRTCEncoder を呼び出すと、たまに WebRTC 側のスレッドで OutOfMemoly になる
        // そのためシングルスレッドに限定する手法を取る

        private BlockingCollection<byte[]> _encodedDataQueue = null;
        private bool _encodedDataTransmitLoopRunning = false;

        /// <summary>
        /// Pins the array so its address can be passed in the event args. It is unpinned as soon as
        /// the handlers return, so handlers must copy the bytes before returning.
        /// </summary>
        private void InvokeTransmitEncodedData(byte[] data)
        {
            var pinnedData = GCHandle.Alloc(data, GCHandleType.Pinned);
            var pinnedAddr = pinnedData.AddrOfPinnedObject();

            var nowNanoTime = JavaSystem.NanoTime();
            long diffMonoTime;
            if (nowNanoTime >= _beforeNanoTime)
            {
                diffMonoTime = nowNanoTime - _beforeNanoTime;
            }
            else
            {
                // A reading below the previous baseline takes this branch instead of a plain
                // subtraction.
                diffMonoTime = long.MaxValue - _beforeNanoTime + nowNanoTime;
            }

            // 90 kHz ticks equal nanoseconds × 9 / 100000. For example, 33,333,333 ns gives 2999
            // ticks with 99,997 left over. A second identical frame brings the remainder to
            // 199,994, which carries one tick and leaves 99,994.
            _timeStamp90KHz += (ulong)(diffMonoTime * 9 / 100000);          // nanosec -> 90k word
            _timeStamp90KHzRemnant += (ulong)(diffMonoTime * 9 % 100000);   // nanosec -> 90k word remnant for utilize next loop

            if (_timeStamp90KHzRemnant > 100000)
            {
                _timeStamp90KHzRemnant -= 100000;
                _timeStamp90KHz++;
            }
            _beforeNanoTime = nowNanoTime;

            Encoded?.Invoke(this, new VideoDataEncodedEventArgs
            {
                Buffer = pinnedAddr,
                BufferLength = data.Length,
                Timestamp = _timeStamp90KHz,
                Format = VideoBitstreamFormat.H264AnnexB
            });
            pinnedData.Free();
        }

        /// <summary>
        /// Runs as the single consumer of the queue, following the comment above. It keeps its own
        /// queue reference so a restart that replaces the field leaves this loop on its original
        /// queue. TryTake blocks until an item arrives and returns false once the queue is
        /// completed and empty.
        /// </summary>
        private void EncodedDataTaskLoop()
        {
            bool overflow = false;
            var encodedDataQueue = _encodedDataQueue;
            if (encodedDataQueue == null)
            {
                _logger.Warning("EncodedDataQueue is not initialized");
                return;
            }

            while (_encodedDataTransmitLoopRunning && (!encodedDataQueue.IsCompleted))
            {
                byte[] encodedData;
                if (!encodedDataQueue.TryTake(out encodedData, Timeout.Infinite))
                {
                    break;
                }

                // queue has remaining data, then transmit only if the loop continues
                if (_encodedDataTransmitLoopRunning)
                {
                    // More than 100 queued items drops the current item and starts discarding.
                    // Every item after that is dropped until fewer than 10 remain, and the item
                    // that ends the discarding is dropped too. Empty arrays are never transmitted.
                    if (encodedDataQueue.Count > 100 && !overflow)
                    {
                        overflow = true;
                        _logger.Warning("EncodedDataQueue is overflow");
                    }
                    else if (overflow)
                    {
                        if (encodedDataQueue.Count < 10)
                        {
                            overflow = false;
                        }
                    }
                    else if (encodedData.Length > 0)
                    {
                        InvokeTransmitEncodedData(encodedData);
                    }
                }
            }
            // The loop disposes the queue it captured, since StopTaskAsync and StartTaskAsync only
            // complete it.
            encodedDataQueue.Dispose();
        }

        public override void OnOutputFormatChanged(MediaCodec codec, MediaFormat format)
        {

        }
        #endregion

        #region ASP.NET Core Platform API
        /// <summary>
        /// Both platform-API members throw NotSupportedException here.
        /// </summary>
        public void SetScreen(string screenId)
        {
            throw new NotSupportedException();
        }
        public void PushVideoData(IntPtr data, int dataLength, ulong timestamp)
        {
            throw new NotSupportedException();
        }
        #endregion

        #region Log
        /// <summary>
        /// Logs the buffer in hex, 16 bytes per line, with the prefix on each line. For example, 20
        /// bytes log as one line of 16 and one of 4. The position is restored afterwards, so the
        /// buffer's read position is unchanged.
        /// </summary>
        private void DumpByteBuffer(string prefix, Java.Nio.ByteBuffer buffer)
        {
            var count = 0;
            var dataDumpString = "";
            var pos = buffer.Position();
            while (buffer.Position() < buffer.Limit())
            {
                var data = buffer.Get();
                if (count == 0)
                {
                    dataDumpString = $"{prefix}: 0x{data:X2}";
                }
                else
                {
                    dataDumpString += $" 0x{data:X2}";
                }
                if (count >= 15)
                {
                    _logger.Debug($"{dataDumpString}");
                    count = 0;
                }
                else
                {
                    ++count;
                }
            }
            buffer.Position(pos);
            if (count > 0)
            {
                _logger.Debug($"{dataDumpString}");
            }
        }
        #endregion
    }
}
