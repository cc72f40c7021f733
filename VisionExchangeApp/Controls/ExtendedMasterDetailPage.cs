using Xamarin.Forms;

namespace VisionExchangeApp.Controls
{
    /// <summary>
    /// MasterDetailPage whose renderer docks the master on the right, SlidePageWidth of the screen
    /// wide.
    /// </summary>
    public class ExtendedMasterDetailPage : MasterDetailPage
    {
        public static readonly BindableProperty SlidePageWidthProperty =
            BindableProperty.Create(nameof(SlidePageWidth), typeof(double), typeof(ExtendedMasterDetailPage), 0.8);

        public double SlidePageWidth
        {
            get => (double)GetValue(SlidePageWidthProperty);
            set => SetValue(SlidePageWidthProperty, value);
        }
    }
}
