/*
 * Registers a renderer for every Xamarin.Forms Entry that only passes construction and element
 * changes to EntryRenderer, leaving native Entry behaviour unchanged.
 */
using Android.Content;
using Android.Views.InputMethods;
using Android.Widget;
using VisionExchangeApp.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.ExportRenderer(typeof(Xamarin.Forms.Entry), typeof(VisionExchangeApp.Renderers.ExtendedEntryRenderer))]

namespace VisionExchangeApp.Renderers
{
    /// <summary>
    /// Entryコントロールの仕様を拡張するためのカスタムレンダラです。
    /// </summary>
    public class ExtendedEntryRenderer : EntryRenderer
    {
        public ExtendedEntryRenderer(Context context) : base(context)
        {

        }

        /// <summary>
        /// The base call creates the native control, so Control is available only after it returns.
        /// </summary>
        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            base.OnElementChanged(e);
        }
    }
}
