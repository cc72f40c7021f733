/*
 * Gives SwitchCell a bindable font size with a default of 17, read by its renderer.
 */
using Xamarin.Forms;

namespace VisionExchangeApp.Controls
{
    /// <summary>
    /// SwitchCell whose renderer sizes its text by FontSize.
    /// </summary>
    public class ExtendedSwitchCell : SwitchCell
    {
        public static readonly BindableProperty FontSizeProperty =
            BindableProperty.Create(nameof(FontSize), typeof(double), typeof(ExtendedSwitchCell), 17.0);

        /// <summary>
        /// Backed by the bindable property, so bindings and styles can set it.
        /// </summary>
        public double FontSize
        {
            get => (double)GetValue(FontSizeProperty);
            set => SetValue(FontSizeProperty, value);
        }
    }
}
