using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VisionExchangeApp.Extensions
{
    /// <summary>
    /// A font size in XAML (<c>{ext:FontSize 17}</c>) that the system font scale does not enlarge
    /// again: the platform already scales text by Scale.
    /// </summary>
    [ContentProperty(nameof(Size))]
    public class FontSizeExtension : IMarkupExtension<double>
    {
        /// <summary>
        /// The system font scale, set by the platform at start.
        /// </summary>
        public static double Scale { get; set; } = 1;

        public double Size { get; set; }

        public double ProvideValue(IServiceProvider serviceProvider) => Size / Scale;

        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider) => ProvideValue(serviceProvider);
    }
}
