/*
 * Renders ExtendedEntryCell through the standard EntryCell view, then applies the cell's FontSize
 * in sp to both the entry text and its label, and copies AutomationId into the entry's
 * ContentDescription.
 */
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;
using VisionExchangeApp.Controls;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.ExportRenderer(typeof(ExtendedEntryCell), typeof(VisionExchangeApp.Renderers.ExtendedEntryCellRenderer))]

namespace VisionExchangeApp.Renderers
{
    /// <summary>
    /// EntryCell用のレンダラークラス
    /// </summary>
    public class ExtendedEntryCellRenderer : EntryCellRenderer
    {
        protected override Android.Views.View GetCellCore(Xamarin.Forms.Cell item, Android.Views.View convertView, ViewGroup parent, Context context)
        {
            // ExEntryCellインスタンスの取得
            var exEntryCell = item as ExtendedEntryCell;

            // Entryのレンダラを取得
            var view = base.GetCellCore(item, convertView, parent, context) as EntryCellView;

            // セルから文字サイズを取得
            float fontSize = (float)exEntryCell.FontSize;

            // 入力欄にUiTest用のIDと文字サイズを設定
            if (view != null)
            {
                view.EditText.ContentDescription = item.AutomationId;
                // Sp units scale with the user's system font setting, so a FontSize of 16 grows
                // when larger accessibility text is chosen.
                view.EditText.SetTextSize(ComplexUnitType.Sp, fontSize);
            }

            // Entryコントロールの直前にあるLabelコントロールはLinearLayoutの最初のコントロール
            var layout = view as LinearLayout;
            // The label is found by position; if the first child is not a TextView, its size is
            // left unchanged.
            var labelView = layout.GetChildAt(0) as TextView;

            if (labelView != null)
            {
                labelView.SetTextSize(ComplexUnitType.Sp, fontSize);
            }

            return view;
        }
    }
}
