// Stand-in for Android.Media's video encoder: a surface-input MediaCodec that turns each frame into one H.264 Annex B access unit.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using Android.OS;
using Android.Views;
using Java.Lang;

namespace Android.Media
{
    public enum MediaCodecCapabilities
    {
        Formatsurface = 0x7F000789,
    }

    public enum BitrateMode
    {
        Vbr = 1,
        Cbr = 2,
    }

    public enum MediaCodecProfileType
    {
        Avcprofilebaseline = 1,
    }

    public enum MediaCodecProfileLevel
    {
        Avclevel41 = 0x1000,
    }

    public enum MediaCodecListKind
    {
        AllCodecs = 1,
    }

    [Flags]
    public enum MediaCodecConfigFlags
    {
        Encode = 1,
    }

    [Flags]
    public enum MediaCodecBufferFlags
    {
        None = 0,
        KeyFrame = 1,
    }

    public class MediaCrypto : Java.Lang.Object
    {
    }

    public class MediaFormat : Java.Lang.Object
    {
        public const string KeyMime = "mime";
        public const string KeyWidth = "width";
        public const string KeyHeight = "height";
        public const string KeyBitRate = "bitrate";
        public const string KeyFrameRate = "frame-rate";
        public const string KeyColorFormat = "color-format";
        public const string KeyIFrameInterval = "i-frame-interval";
        public const string KeyBitrateMode = "bitrate-mode";
        public const string KeyProfile = "profile";
        public const string KeyLevel = "level";

        private readonly SortedDictionary<string, object> _values = new SortedDictionary<string, object>();

        public static MediaFormat CreateVideoFormat(string mime, int width, int height)
        {
            var format = new MediaFormat();
            format._values[KeyMime] = mime;
            format.SetInteger(KeyWidth, width);
            format.SetInteger(KeyHeight, height);
            return format;
        }

        public void SetInteger(string name, int value) => _values[name] = value;

        /// <summary>
        /// A missing or non-integer value throws a plain Java.Lang.Exception here, where Android
        /// throws NullPointerException or ClassCastException.
        /// </summary>
        public int GetInteger(string name) => _values.TryGetValue(name, out var v) && v is int i ? i : throw new Java.Lang.Exception("No integer " + name);

        public bool ContainsKey(string name) => _values.ContainsKey(name);

        internal void SetBytes(string name, byte[] value) => _values[name] = value;

        public Java.Nio.ByteBuffer GetByteBuffer(string name) => _values.TryGetValue(name, out var v) && v is byte[] b ? Java.Nio.ByteBuffer.Wrap(b) : null;

        public override string ToString() => "{" + string.Join(", ", _values.Select(kv => kv.Key + "=" + (kv.Value is byte[] b ? "byte[" + b.Length + "]" : kv.Value))) + "}";
    }

    public class MediaCodecInfo : Java.Lang.Object
    {
        internal MediaCodecInfo(string name, bool hardware) { Name = name; IsHardware = hardware; }

        public string Name { get; }
        public bool IsEncoder => true;
        internal bool IsHardware { get; }

        public string[] GetSupportedTypes() => new[] { "video/avc" };

        public CodecCapabilities GetCapabilitiesForType(string type) =>
            type == "video/avc" ? new CodecCapabilities(IsHardware) : throw new Java.Lang.IllegalArgumentException("Unsupported type " + type);

        public class CodecCapabilities : Java.Lang.Object
        {
            internal CodecCapabilities(bool hardware)
            {
                EncoderCapabilities = new EncoderCapabilities(hardware);
            }

            public int[] ColorFormats { get; } = { (int)MediaCodecCapabilities.Formatsurface, 0x15 };
            public EncoderCapabilities EncoderCapabilities { get; }
            public VideoCapabilities VideoCapabilities { get; } = new VideoCapabilities();
        }

        /// <summary>The hardware encoder has both rate modes, the software one VBR only.</summary>
        public class EncoderCapabilities : Java.Lang.Object
        {
            private readonly bool _hardware;
            internal EncoderCapabilities(bool hardware) { _hardware = hardware; }
            public bool IsBitrateModeSupported(BitrateMode mode) => mode == BitrateMode.Vbr || (_hardware && mode == BitrateMode.Cbr);
        }

        public class VideoCapabilities : Java.Lang.Object
        {
            public int WidthAlignment => 2;
            public int HeightAlignment => 2;
            /// <summary>
            /// Sizes and rates are fixed here, even dimensions from 64 to 2048 at up to 60 frames a
            /// second, not read from the device.
            /// </summary>
            public Util.Range SupportedWidths { get; } = new Util.Range(64, 2048);
            public Util.Range SupportedHeights { get; } = new Util.Range(64, 2048);

            public bool AreSizeAndRateSupported(int width, int height, double frameRate) =>
                width >= SupportedWidths.Lower && width <= SupportedWidths.Upper && height >= SupportedHeights.Lower && height <= SupportedHeights.Upper
                && width % WidthAlignment == 0 && height % HeightAlignment == 0 && frameRate <= 60;
        }
    }

    /// <summary>The phone's codecs: a hardware and a software H.264 encoder.</summary>
    public class MediaCodecList : Java.Lang.Object
    {
        /// <summary>
        /// A fixed pair of encoders stands in for the device's list, and the kind passed to the
        /// constructor is ignored.
        /// </summary>
        internal static readonly MediaCodecInfo[] Encoders =
        {
            new MediaCodecInfo("OMX.qcom.video.encoder.avc", true),
            new MediaCodecInfo("OMX.google.h264.encoder", false),
        };

        public MediaCodecList(MediaCodecListKind kind) { }

        public MediaCodecInfo[] GetCodecInfos() => Encoders.ToArray();
    }

    /// <summary>
    /// An H.264 encoder with surface input. Each frame queued on its input surface becomes one output
    /// buffer, handed to the callback on the codec's own thread: an Annex B access unit (SPS and PPS
    /// before each IDR) whose slice carries the frame's number and size, padded to the bit rate.
    /// </summary>
    public class MediaCodec : Java.Lang.Object
    {
        public const string ParameterKeyVideoBitrate = "video-bitrate";
        public const string ParameterKeyRequestSync = "request-sync";

        private enum State { Uninitialized, Configured, Executing, Released }

        private readonly object _gate = new object();
        private readonly Dictionary<int, (byte[] Data, MediaFormat Format)> _outputs = new Dictionary<int, (byte[], MediaFormat)>();
        private State _state;
        private Callback _callback;
        private MediaFormat _format;
        private Surface _inputSurface;
        private BlockingCollection<Frame> _frames;
        private Thread _thread;
        private int _nextIndex;
        private long _encoded;
        private volatile bool _syncRequested;
        private int _bitRate;

        private MediaCodec(MediaCodecInfo info) { CodecInfo = info; }

        public MediaCodecInfo CodecInfo { get; }

        public static MediaCodec CreateEncoderByType(string type) =>
            type == "video/avc" ? new MediaCodec(MediaCodecList.Encoders[0]) : throw new Java.IO.IOException("No encoder for " + type);

        public static MediaCodec CreateByCodecName(string name) =>
            new MediaCodec(MediaCodecList.Encoders.FirstOrDefault(c => c.Name == name) ?? throw new Java.Lang.IllegalArgumentException("No codec " + name));

        private void Expect(State state, string call)
        {
            if (_state != state) throw new IllegalStateException(call + " in state " + _state);
        }

        public void SetCallback(Callback cb) => _callback = cb;

        public void Configure(MediaFormat format, Surface surface, MediaCrypto crypto, MediaCodecConfigFlags flags)
        {
            lock (_gate)
            {
                Expect(State.Uninitialized, "Configure");
                // Only encoder configuration with surface input and a bit-rate key is accepted;
                // Android also configures decoders and buffer input.
                if (!flags.HasFlag(MediaCodecConfigFlags.Encode)) throw new Java.Lang.IllegalArgumentException("Only encoding is supported");
                if (format.GetInteger(MediaFormat.KeyColorFormat) != (int)MediaCodecCapabilities.Formatsurface) throw new Java.Lang.IllegalArgumentException("Only surface input is supported");
                _format = format;
                _bitRate = format.GetInteger(MediaFormat.KeyBitRate);
                _state = State.Configured;
            }
        }

        public Surface CreateInputSurface()
        {
            lock (_gate)
            {
                Expect(State.Configured, "CreateInputSurface");
                _frames = new BlockingCollection<Frame>();
                return _inputSurface = new Surface(f => { try { _frames.Add(f); } catch (InvalidOperationException) { } },
                    _format.GetInteger(MediaFormat.KeyWidth), _format.GetInteger(MediaFormat.KeyHeight));
            }
        }

        public void Start()
        {
            lock (_gate)
            {
                Expect(State.Configured, "Start");
                // A callback is required here, while Android also allows synchronous use through
                // DequeueOutputBuffer without one.
                if (_callback == null || _frames == null) throw new IllegalStateException("Start needs a callback and an input surface");
                _state = State.Executing;
                var frames = _frames;
                _thread = new Thread(() => Encode(frames)) { IsBackground = true, Name = "MediaCodec " + CodecInfo.Name };
                _thread.Start();
            }
        }

        private void Encode(BlockingCollection<Frame> frames)
        {
            var width = _format.GetInteger(MediaFormat.KeyWidth);
            var height = _format.GetInteger(MediaFormat.KeyHeight);
            var frameRate = _format.ContainsKey(MediaFormat.KeyFrameRate) ? _format.GetInteger(MediaFormat.KeyFrameRate) : 30;
            var keyInterval = Math.Max(1, (_format.ContainsKey(MediaFormat.KeyIFrameInterval) ? _format.GetInteger(MediaFormat.KeyIFrameInterval) : 1) * frameRate);
            var sps = Nal(0x67, new byte[] { 0x42, 0xC0, 0x29 }, $"{width}x{height}");
            var pps = Nal(0x68, new byte[] { 0xCE, 0x3C, 0x80 }, "");
            var outputFormat = MediaFormat.CreateVideoFormat("video/avc", width, height);
            outputFormat.SetBytes("csd-0", sps);
            outputFormat.SetBytes("csd-1", pps);
            _callback.OnOutputFormatChanged(this, outputFormat);

            foreach (var frame in frames.GetConsumingEnumerable())
            {
                var key = _encoded % keyInterval == 0 || _syncRequested;
                _syncRequested = false;
                var slice = Nal((byte)(key ? 0x65 : 0x41), Array.Empty<byte>(), $"frame={frame.Number} size={frame.Width}x{frame.Height} ");
                // Output sizes are synthetic: each unit is padded with filler bytes to
                // bitRate/8/frameRate, so 2,000,000 bit/s at 30 frames gives 8333 bytes unless the
                // slice is longer.
                var size = Math.Max(slice.Length, _bitRate / 8 / frameRate);
                var unit = (key ? sps.Concat(pps) : Enumerable.Empty<byte>()).Concat(slice).Concat(Enumerable.Repeat((byte)0xAA, size - slice.Length)).ToArray();
                int index;
                lock (_gate)
                {
                    if (_state != State.Executing) return;
                    index = _nextIndex++;
                    _outputs[index] = (unit, outputFormat);
                }
                _encoded++;
                var info = new BufferInfo { Offset = 0, Size = unit.Length, PresentationTimeUs = frame.TimeNs / 1000, Flags = key ? MediaCodecBufferFlags.KeyFrame : MediaCodecBufferFlags.None };
                _callback.OnOutputBufferAvailable(this, index, info);
            }
        }

        /// <summary>A NAL unit with a 4-byte start code; the text is ASCII, so no start code can appear inside.</summary>
        private static byte[] Nal(byte header, byte[] body, string text) =>
            new byte[] { 0, 0, 0, 1, header }.Concat(body).Concat(Encoding.ASCII.GetBytes(text)).ToArray();

        public Java.Nio.ByteBuffer GetOutputBuffer(int index)
        {
            lock (_gate)
            {
                Expect(State.Executing, "GetOutputBuffer");
                return _outputs.TryGetValue(index, out var output) ? Java.Nio.ByteBuffer.Wrap(output.Data) : null;
            }
        }

        public MediaFormat GetOutputFormat(int index)
        {
            lock (_gate)
            {
                Expect(State.Executing, "GetOutputFormat");
                return _outputs.TryGetValue(index, out var output) ? output.Format : null;
            }
        }

        public void ReleaseOutputBuffer(int index, bool render)
        {
            lock (_gate)
            {
                Expect(State.Executing, "ReleaseOutputBuffer");
                if (!_outputs.Remove(index)) throw new IllegalStateException("Buffer " + index + " not dequeued");
            }
        }

        public void SetParameters(Bundle parameters)
        {
            lock (_gate)
            {
                Expect(State.Executing, "SetParameters");
                if (parameters.ContainsKey(ParameterKeyVideoBitrate)) _bitRate = parameters.GetInt(ParameterKeyVideoBitrate);
                if (parameters.ContainsKey(ParameterKeyRequestSync)) _syncRequested = true;
            }
        }

        public void Stop()
        {
            Thread thread;
            lock (_gate)
            {
                if (_state == State.Released) throw new IllegalStateException("Stop after Release");
                _state = State.Uninitialized;
                _inputSurface?.Release();
                _frames?.CompleteAdding();
                _outputs.Clear();
                thread = _thread;
                _thread = null;
            }
            if (thread != null && thread != Thread.CurrentThread) thread.Join();
        }

        public void Release()
        {
            if (_state != State.Uninitialized && _state != State.Released) Stop();
            _state = State.Released;
        }

        public class BufferInfo : Java.Lang.Object
        {
            public int Offset { get; set; }
            public int Size { get; set; }
            public long PresentationTimeUs { get; set; }
            public MediaCodecBufferFlags Flags { get; set; }
        }

        public class CodecException : IllegalStateException
        {
        }

        public abstract class Callback : Java.Lang.Object
        {
            public abstract void OnError(MediaCodec codec, CodecException e);
            public abstract void OnInputBufferAvailable(MediaCodec codec, int index);
            public abstract void OnOutputBufferAvailable(MediaCodec codec, int index, BufferInfo info);
            public abstract void OnOutputFormatChanged(MediaCodec codec, MediaFormat format);
        }
    }
}
