/*
 * Replaces the renderer for every Xamarin.Forms ListView. After the base setup, it marks the
 * native list as not important for accessibility.
 */
using Android.Content;
using Android.Views;
using VisionExchangeApp.Renderers;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.ExportRenderer(typeof(Xamarin.Forms.ListView), typeof(VisionExchangeApp.Renderers.CustomListViewRenderer))]

namespace VisionExchangeApp.Renderers
{
    /// <summary>
    /// ListView用のレンダラークラス
    /// </summary>
    public class CustomListViewRenderer : ListViewRenderer
    {
        private Context _context;

        public CustomListViewRenderer(Context context) : base(context)
        {
            _context = context;
        }

        protected override void OnElementChanged(Xamarin.Forms.Platform.Android.ElementChangedEventArgs<Xamarin.Forms.ListView> e)
        {
            // This runs first because the base call creates Control. Setting the flag before it
            // would find no native list.
            base.OnElementChanged(e);
            // A detach passes a null NewElement, so nothing changes then.
            if (e.NewElement != null && Control != null)
            {
                // Only the list container is hidden from accessibility; rows remain reachable.
                // Applied once per new element.
                Control.ImportantForAccessibility = ImportantForAccessibility.No;
            }
        }
    }
}
