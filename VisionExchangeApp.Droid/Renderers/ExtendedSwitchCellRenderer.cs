/*
 * Adjusts the standard SwitchCell view for ExtendedSwitchCell. The switch gets the cell's
 * AutomationId as its ContentDescription for UI tests, and the label in the second child layout
 * gets the cell's FontSize in sp.
 */
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;
using VisionExchangeApp.Controls;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.ExportRenderer(typeof(ExtendedSwitchCell), typeof(VisionExchangeApp.Renderers.ExtendedSwitchCellRenderer))]

namespace VisionExchangeApp.Renderers
{
    /// <summary>
    /// SwitchCell用のレンダラークラス
    /// </summary>
    public class ExtendedSwitchCellRenderer : SwitchCellRenderer
    {
        /// <summary>
        /// CellのView取得処理
        /// </summary>
        /// <param name="item">実体</param>
        /// <param name="convertView">View</param>
        /// <param name="parent">親のView</param>
        /// <param name="context">Context</param>
        protected override Android.Views.View GetCellCore(Xamarin.Forms.Cell item, Android.Views.View convertView, ViewGroup parent, Context context)
        {
            // Renderer取得
            var view = base.GetCellCore(item, convertView, parent, context) as SwitchCellView;

            // IDからUiTest用のIDを取得した値を設定
            // (例：ExEntryCellSample_Value_Label)
            if (view != null)
            {
                view.AccessoryView.ContentDescription = item.AutomationId;
            }

            // SwitchCellのValueのLabelを取り出して文字サイズを設定
            var exSwitchCell = item as ExtendedSwitchCell;
            // The layout is walked by position: the row's second child is a LinearLayout whose
            // first child is the label. Any level that is missing or of another type skips the
            // resize.
            var container = view as LinearLayout;
            if (container != null)
            {
                var valueLayout = container.GetChildAt(1) as LinearLayout;
                if (valueLayout != null)
                {
                    var labelView = valueLayout.GetChildAt(0) as TextView;
                    if (labelView != null)
                    {
                        labelView.SetTextSize(ComplexUnitType.Sp, (float)exSwitchCell.FontSize);
                    }
                }
            }

            // Returns the same view as a LinearLayout, which is null when the standard view is not
            // one.
            return container;
        }
    }
}
