// Stand-in for Android.Media.Projection: screen-capture permission intents and the projection they grant.
using Android.App;
using Android.Content;
using Android.Hardware.Display;
using Android.OS;
using Android.Views;

namespace Android.Media.Projection
{
    public class MediaProjectionManager : Java.Lang.Object
    {
        public const string ActionScreenCapture = "android.media.projection.action.SCREEN_CAPTURE";

        public Intent CreateScreenCaptureIntent() => new Intent(ActionScreenCapture);

        /// <summary>Only a granted screen-capture answer gives a projection.</summary>
        public MediaProjection GetMediaProjection(int resultCode, Intent resultData) =>
            resultCode == (int)Result.Ok && resultData?.Action == ActionScreenCapture ? new MediaProjection() : null;
    }

    public class MediaProjection : Java.Lang.Object
    {
        public bool IsStopped { get; private set; }

        public void Stop() => IsStopped = true;

        public VirtualDisplay CreateVirtualDisplay(string name, int width, int height, int dpi, DisplayFlags flags, Surface surface, VirtualDisplay.Callback callback, Handler handler)
        {
            if (IsStopped) throw new Java.Lang.IllegalStateException("MediaProjection stopped");
            // Only the size and surface are kept. The name, dpi, flags, callback and handler are
            // ignored, unlike Android.
            return new VirtualDisplay(width, height, surface);
        }
    }
}
