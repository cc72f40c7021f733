using Android.App;
using Android.Content;

namespace VisionExchangeApp.Infrastructures.Messenger
{
    /// <summary>
    /// The user's answer to the screen capture request.
    /// </summary>
    public class ScreenCaptureIntentMessage
    {
        public Intent Permission { get; set; }
        public Result Result { get; set; }
    }
}
