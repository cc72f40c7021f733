/*
 * Registers a renderer for every Xamarin.Forms Button that adds no behaviour of its own: the
 * constructor and OnDraw only pass through to ButtonRenderer.
 */
using Android.Content;
using Android.Graphics;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.ExportRenderer(typeof(Xamarin.Forms.Button), typeof(VisionExchangeApp.Renderers.CustomButtonRenderer))]

namespace VisionExchangeApp.Renderers
{
    public class CustomButtonRenderer : ButtonRenderer
    {
        public CustomButtonRenderer(Context context) : base(context)
        {

        }

        protected override void OnDraw(Canvas canvas)
        {
            base.OnDraw(canvas);
        }
    }
}
