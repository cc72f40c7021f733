using Xamarin.Forms;

namespace VisionExchangeApp.Controls
{
    /// <summary>
    /// Button without a background; its renderer reports touches, and a pressed button is dimmed.
    /// </summary>
    public class TransparentButton : Button
    {
        public TransparentButton()
        {
            BackgroundColor = Color.Transparent;
        }

        public void OnPressed() => Opacity = 0.5;

        public void OnReleased() => Opacity = 1;
    }
}
