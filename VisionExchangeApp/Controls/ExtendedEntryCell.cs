using Xamarin.Forms;

namespace VisionExchangeApp.Controls
{
    /// <summary>
    /// EntryCell whose renderer sizes its text by FontSize.
    /// </summary>
    public class ExtendedEntryCell : EntryCell
    {
        public static readonly BindableProperty FontSizeProperty =
            BindableProperty.Create(nameof(FontSize), typeof(double), typeof(ExtendedEntryCell), 17.0);

        public double FontSize
        {
            get => (double)GetValue(FontSizeProperty);
            set => SetValue(FontSizeProperty, value);
        }
    }
}
