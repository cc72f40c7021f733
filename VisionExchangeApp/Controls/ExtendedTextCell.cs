using Xamarin.Forms;

namespace VisionExchangeApp.Controls
{
    /// <summary>
    /// TextCell whose renderer sizes its text by FontSize.
    /// </summary>
    public class ExtendedTextCell : TextCell
    {
        public static readonly BindableProperty FontSizeProperty =
            BindableProperty.Create(nameof(FontSize), typeof(double), typeof(ExtendedTextCell), 17.0);

        public double FontSize
        {
            get => (double)GetValue(FontSizeProperty);
            set => SetValue(FontSizeProperty, value);
        }
    }
}
