using Android.Content.Res;

namespace VisionExchangeApp.Infrastructures.Messenger
{
    /// <summary>
    /// The screen's real size in pixels and its orientation after a configuration change.
    /// </summary>
    public class ScreenConfiguration
    {
        public Orientation Orientation { get; set; }
        public int WidthPixels { get; set; }
        public int HeightPixels { get; set; }
        public float Density { get; set; }
    }
}
