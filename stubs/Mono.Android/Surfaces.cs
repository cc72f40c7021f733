// Stand-in for Android's surfaces and virtual displays: frames (a number and a size) passed from a producer to its consumer.
using System;
using System.Threading;
using Java.Lang;

namespace Android.Views
{
    /// <summary>A frame on a surface: its number on the display that drew it, its size and when it was drawn.</summary>
    internal readonly record struct Frame(long Number, int Width, int Height, long TimeNs);

    /// <summary>The producer side of a buffer queue: frames queued here reach its consumer.</summary>
    public class Surface : Java.Lang.Object
    {
        private readonly Action<Frame> _consumer;

        internal Surface(Action<Frame> consumer, int width, int height)
        {
            _consumer = consumer;
            Width = width;
            Height = height;
        }

        public Surface(Graphics.SurfaceTexture surfaceTexture) : this(surfaceTexture.Queue, 0, 0) { }

        internal int Width { get; }
        internal int Height { get; }

        public bool IsValid { get; private set; } = true;

        internal bool Queue(Frame frame)
        {
            if (!IsValid) return false;
            _consumer(frame);
            return true;
        }

        public void Release() => IsValid = false;
    }
}

namespace Android.Graphics
{
    /// <summary>Takes frames from a surface and raises FrameAvailable; UpdateTexImage latches the newest.</summary>
    public class SurfaceTexture : Java.Lang.Object
    {
        private readonly object _gate = new object();
        private Views.Frame? _pending;

        public SurfaceTexture(int texName)
        {
            TexName = texName;
            Opengl.GLES20.Attach(texName, this);
        }

        public event EventHandler<FrameAvailableEventArgs> FrameAvailable;

        internal int TexName { get; }

        internal Views.Frame? Current { get; private set; }

        internal bool IsReleased { get; private set; }

        public void SetDefaultBufferSize(int width, int height)
        {
        }

        internal void Queue(Views.Frame frame)
        {
            if (IsReleased) return;
            lock (_gate) _pending = frame;
            FrameAvailable?.Invoke(this, new FrameAvailableEventArgs());
        }

        public void UpdateTexImage()
        {
            if (IsReleased) throw new IllegalStateException("SurfaceTexture released");
            lock (_gate)
            {
                if (_pending != null) Current = _pending;
                _pending = null;
            }
        }

        public void GetTransformMatrix(float[] mtx) => Opengl.Matrix.SetIdentityM(mtx, 0);

        public void ReleaseTexImage() => Current = null;

        public void Release()
        {
            IsReleased = true;
            Opengl.GLES20.Detach(TexName, this);
        }

        public class FrameAvailableEventArgs : EventArgs
        {
        }
    }
}

namespace Android.OS
{
    public class Handler : Java.Lang.Object
    {
    }
}

namespace Android.Hardware.Display
{
    [Flags]
    public enum VirtualDisplayFlags
    {
        AutoMirror = 16,
    }

    /// <summary>Mirrors the screen: draws a frame into its surface at the display rate until released.</summary>
    public class VirtualDisplay : Java.Lang.Object
    {
        public const int RefreshRate = 60;
        private readonly Timer _timer;
        private long _frames;

        internal VirtualDisplay(int width, int height, Views.Surface surface)
        {
            Surface = surface;
            _timer = new Timer(_ =>
            {
                if (Surface?.IsValid == true) Surface.Queue(new Views.Frame(Interlocked.Increment(ref _frames), width, height, JavaSystem.NanoTime()));
            }, null, 0, 1000 / RefreshRate);
        }

        public Views.Surface Surface { get; private set; }

        public Views.Display Display { get; } = new Views.Display();

        public void Release()
        {
            _timer.Dispose();
            Surface = null;
        }

        public abstract class Callback : Java.Lang.Object
        {
        }
    }
}
