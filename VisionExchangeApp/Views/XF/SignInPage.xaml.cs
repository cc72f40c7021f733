/*
 * Code-behind that builds the page from its XAML and implements IPreventBackPress, adding no
 * members of its own.
 */
using VisionExchangeApp.Services;
using Xamarin.Forms;

namespace VisionExchangeApp.Views.XF
{
    public partial class SignInPage : ContentPage, IPreventBackPress
    {
        public SignInPage()
        {
            InitializeComponent();
        }
    }
}
