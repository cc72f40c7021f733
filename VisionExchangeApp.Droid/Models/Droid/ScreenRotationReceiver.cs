/*
 * Reads the real display metrics on every broadcast and compares the pixel size with the last size
 * it sent, which is kept in _width and _height. Only a change of size goes out, through
 * FormsMessenger.
 */
using Android.Content;
using Android.Util;
using Android.Views;
using Java.Interop;
using VisionExchangeApp.Infrastructures.Messenger;

namespace VisionExchangeApp.Models.Droid
{
    /// <summary>
    /// On a configuration change that alters the screen's real size, sends the new size and
    /// orientation as a ScreenConfiguration message.
    /// </summary>
    public class ScreenRotationReceiver : BroadcastReceiver
    {
        private readonly FormsMessenger _messenger = new FormsMessenger();
        private int _width;
        private int _height;

        public override void OnReceive(Context context, Intent intent)
        {
            var metrics = new DisplayMetrics();
            // GetRealMetrics measures the whole display, including system bars, not just the area
            // the app can use.
            context.GetSystemService(Context.WindowService).JavaCast<IWindowManager>().DefaultDisplay.GetRealMetrics(metrics);
            // Both fields start at zero, so the first broadcast always sends. A broadcast that
            // leaves the size unchanged, such as a change of density only, sends nothing.
            if (metrics.WidthPixels == _width && metrics.HeightPixels == _height)
            {
                return;
            }
            _width = metrics.WidthPixels;
            _height = metrics.HeightPixels;
            // The orientation comes from the current resources configuration, not from comparing
            // width with height. This receiver is the sender.
            _messenger.Send(new ScreenConfiguration
            {
                Orientation = context.Resources.Configuration.Orientation,
                WidthPixels = metrics.WidthPixels,
                HeightPixels = metrics.HeightPixels,
                Density = metrics.Density,
            }, this);
        }
    }
}
