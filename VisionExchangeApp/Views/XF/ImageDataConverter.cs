using System;
using System.Globalization;
using System.IO;
using Xamarin.Forms;

namespace VisionExchangeApp.Views.XF
{
    /// <summary>
    /// Shows image bytes (a snapshot's thumbnail) in an Image; null shows nothing.
    /// </summary>
    public class ImageDataConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            value is byte[] data ? ImageSource.FromStream(() => new MemoryStream(data)) : null;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
            throw new NotSupportedException();
    }
}
