using Xamarin.Forms;
using Xamarin.Forms.Xaml;

[assembly: XamlCompilation(XamlCompilationOptions.Compile)]

namespace VisionExchangeApp.Views.XF
{
    /// <summary>
    /// The first main page, shown before the container exists; the other pages open over it.
    /// </summary>
    public class RootPage : NavigationPage
    {
        public RootPage() : base(new ContentPage())
        {
        }
    }
}
