/*
 * Registers a renderer for every TableView that swaps in ExtendedTableViewModelRenderer to build
 * rows. It also marks the native ListView itself as not important for accessibility.
 */
using System.ComponentModel;
using Android.Content;
using Android.Views;
using Android.Widget;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.ExportRenderer(typeof(Xamarin.Forms.TableView), typeof(VisionExchangeApp.Renderers.ExtendedTableViewRenderer))]

namespace VisionExchangeApp.Renderers
{
    /// <summary>
    /// TableView用のレンダラークラス
    /// </summary>
    public class ExtendedTableViewRenderer : TableViewRenderer
    {
        public ExtendedTableViewRenderer(Context context) : base(context)
        {
        }

        /// <summary>
        /// TableViewModelRendererインスタンスの取得(オーバーライド)
        /// </summary>
        /// <param name="listView">ListView</param>
        /// <param name="view">View</param>
        /// <returns>TableViewModelRendererインスタンス</returns>
        protected override TableViewModelRenderer GetModelRenderer(Android.Widget.ListView listView, TableView view)
        {
            // Called by the base renderer to get the adapter for the list; returning the extended
            // one is what makes its row styling apply.
            return new ExtendedTableViewModelRenderer(Context, listView, view);
        }

        /// <summary>
        /// Elementのプロパティ変更が発生したときの処理
        /// </summary>
        /// <param name="sender">message送信者</param>
        /// <param name="e">イベント引数</param>
        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // 標準の処理を行う
            base.OnElementPropertyChanged(sender, e);

            // ListView自体はアクセシビリティの対象外とする
            if (e.PropertyName != null && Control != null)
            {
                // Reapplied after every named property change, once the base handling has run.
                Control.ImportantForAccessibility = ImportantForAccessibility.No;
            }
        }
    }
}
