/*
 * Code-behind whose constructor only builds the page from its XAML.
 */
using Xamarin.Forms;

namespace VisionExchangeApp.Views.XF
{
    public partial class MirroringPage : ContentPage
    {
        public MirroringPage()
        {
            InitializeComponent();
        }
    }
}
