/*
 * Adds a bindable SelectedItemBackground color to ViewCell. It defaults to Color.Default and is
 * stored through BindableProperty, so bindings and styles can set it.
 */
using Xamarin.Forms;

namespace VisionExchangeApp.Controls
{
    /// <summary>
    /// ViewCell whose renderer paints the selected row with SelectedItemBackground.
    /// </summary>
    public class ExtendedViewCell : ViewCell
    {
        public static readonly BindableProperty SelectedItemBackgroundProperty =
            BindableProperty.Create(nameof(SelectedItemBackground), typeof(Color), typeof(ExtendedViewCell), Color.Default);

        public Color SelectedItemBackground
        {
            get => (Color)GetValue(SelectedItemBackgroundProperty);
            set => SetValue(SelectedItemBackgroundProperty, value);
        }
    }
}
