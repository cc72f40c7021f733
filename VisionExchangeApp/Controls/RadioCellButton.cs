using Xamarin.Forms;

namespace VisionExchangeApp.Controls
{
    /// <summary>
    /// One choice of a radio group; its renderer reads CheckedVoiceText or UncheckedVoiceText aloud.
    /// </summary>
    public class RadioCellButton : Button
    {
        public static readonly BindableProperty IsCheckedProperty =
            BindableProperty.Create(nameof(IsChecked), typeof(bool), typeof(RadioCellButton), false);

        public bool IsChecked
        {
            get => (bool)GetValue(IsCheckedProperty);
            set => SetValue(IsCheckedProperty, value);
        }

        public string CheckedVoiceText { get; set; }

        public string UncheckedVoiceText { get; set; }
    }
}
