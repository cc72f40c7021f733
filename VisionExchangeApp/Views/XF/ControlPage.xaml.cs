/*
 * Code-behind on ExtendedMasterDetailPage whose constructor only loads the page's XAML.
 */
using VisionExchangeApp.Controls;

namespace VisionExchangeApp.Views.XF
{
    public partial class ControlPage : ExtendedMasterDetailPage
    {
        public ControlPage()
        {
            InitializeComponent();
        }
    }
}
