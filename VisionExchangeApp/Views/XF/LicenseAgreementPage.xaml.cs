/*
 * Code-behind that only builds the page from its XAML through InitializeComponent.
 */
using Xamarin.Forms;

namespace VisionExchangeApp.Views.XF
{
    public partial class LicenseAgreementPage : ContentPage
    {
        public LicenseAgreementPage()
        {
            InitializeComponent();
        }
    }
}
