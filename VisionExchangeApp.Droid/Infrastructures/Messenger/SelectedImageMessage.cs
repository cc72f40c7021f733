using Android.App;
using Android.Content;

namespace VisionExchangeApp.Infrastructures.Messenger
{
    /// <summary>
    /// The result of the image gallery activity.
    /// </summary>
    public class SelectedImageMessage
    {
        public Intent Permission { get; set; }
        public Result Result { get; set; }
    }
}
