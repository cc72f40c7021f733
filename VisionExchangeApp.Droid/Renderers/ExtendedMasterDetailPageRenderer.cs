/*
 * Places the master panel of ExtendedMasterDetailPage on the right edge of the drawer and sizes it
 * as a fraction of the screen, reading the base renderer's private _masterLayout field through
 * reflection.
 */
using System.Reflection;
using Android.Content;
using Android.Views;
using AndroidX.DrawerLayout.Widget;
using VisionExchangeApp.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android.AppCompat;

[assembly: Xamarin.Forms.ExportRenderer(typeof(ExtendedMasterDetailPage), typeof(VisionExchangeApp.Renderers.ExtendedMasterDetailPageRenderer))]

namespace VisionExchangeApp.Renderers
{
    public class ExtendedMasterDetailPageRenderer : MasterDetailPageRenderer
    {
        public ExtendedMasterDetailPageRenderer(Context context) : base(context)
        {
        }


        protected override void OnElementChanged(VisualElement oldElement, VisualElement newElement)
        {
            base.OnElementChanged(oldElement, newElement);

            // Set the width of the master page as a ratio of the screen width
            var masterLayoutField = this.GetType().BaseType.GetField("_masterLayout", BindingFlags.NonPublic | BindingFlags.Instance);
            // GetField on BaseType finds the field only when this class directly derives from the
            // renderer that declares _masterLayout.
            var masterLayout = (ViewGroup)masterLayoutField.GetValue(this);

            var masterLayoutParams = new DrawerLayout.LayoutParams(masterLayout.LayoutParameters);
            masterLayoutParams.Gravity = (int)GravityFlags.Right;

            var extendedMasterDetailPage = newElement as ExtendedMasterDetailPage;
            var orientation = this.Resources.Configuration.Orientation;
            // Uses the height in landscape and the width in portrait. For example, with
            // SlidePageWidth 0.8 and a basis of 1080 pixels, the panel is 864 pixels wide.
            var width = (orientation == Android.Content.Res.Orientation.Landscape)
                ? (Resources.DisplayMetrics.HeightPixels)
                : (Resources.DisplayMetrics.WidthPixels);
            masterLayoutParams.Width = (int)(extendedMasterDetailPage.SlidePageWidth * width);

            masterLayout.LayoutParameters = masterLayoutParams;

            // Tablets take 0.15 off the ratio, so the same example gives (0.8 - 0.15) * 1080 = 702
            // pixels. The parameters are assigned again to apply the change.
            if (Device.Idiom == TargetIdiom.Tablet)
            {
                masterLayoutParams.Width = (int)((extendedMasterDetailPage.SlidePageWidth - 0.15) * width);
                masterLayout.LayoutParameters = masterLayoutParams;
            }
        }
    }
}
