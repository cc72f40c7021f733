/*
 * Gives ExtendedViewCell rows a selection background. When IsSelected changes,
 * OnCellPropertyChanged paints the view last built by GetCellCore with the cell's
 * SelectedItemBackground and remembers that colour. Later calls to GetCellCore paint their new
 * view with the remembered colour.
 */
using Android.Content;
using Android.Graphics.Drawables;
using Android.Views;
using VisionExchangeApp.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using AViews = Android.Views;

[assembly: Xamarin.Forms.ExportRenderer(typeof(ExtendedViewCell), typeof(VisionExchangeApp.Renderers.ExtendedViewCellRenderer))]

namespace VisionExchangeApp.Renderers
{
    public class ExtendedViewCellRenderer : ViewCellRenderer
    {
        /// <summary>
        /// Last view returned by GetCellCore; the target of later selection paints.
        /// </summary>
        private AViews.View _cellCore;
        private Drawable _unselectedBackground;
        /// <summary>
        /// Starts as default(Color) and stays so until an IsSelected change records a colour.
        /// </summary>
        private Color _selectedItemBackground;

        /// <summary>
        /// Renderer選択状態反映
        /// </summary>
        /// <param name="item">対象となるアイテム</param>
        /// <param name="convertView">対象となるView</param>
        /// <param name="parent">親View</param>
        /// <param name="context">Context</param>
        /// <returns>変更反映後View</returns>
        protected override AViews.View GetCellCore(Cell item, AViews.View convertView, ViewGroup parent, Context context)
        {
            try
            {
                // 標準rendererにViewを作成させる
                _cellCore = base.GetCellCore(item, convertView, parent, context);
                _unselectedBackground = _cellCore.Background;
                // This is the colour last recorded by OnCellPropertyChanged. Before any selection
                // change none is recorded, and the view keeps its own background.
                if (_selectedItemBackground != default(Color))
                {
                    _cellCore.SetBackgroundColor(_selectedItemBackground.ToAndroid());
                }
            }
            catch
            {
                // Any exception from the base builds an empty View on the application context
                // instead, so the list still gets a row.
                _cellCore = new AViews.View(Android.App.Application.Context);
            }

            return _cellCore;
        }

        /// <summary>
        /// Property Changed時処理
        /// </summary>
        /// <param name="sender">イベント発行者</param>
        /// <param name="args">イベント引数</param>
        protected override void OnCellPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            // 標準の処理を実施
            base.OnCellPropertyChanged(sender, args);

            // Both selecting and deselecting apply SelectedItemBackground; the colour is read from
            // the cell each time.
            if (args.PropertyName == "IsSelected")
            {
                var selectedCell = sender as ExtendedViewCell;
                _cellCore.SetBackgroundColor(selectedCell.SelectedItemBackground.ToAndroid());
                _selectedItemBackground = selectedCell.SelectedItemBackground;
            }
        }
    }
}
