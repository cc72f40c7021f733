/*
 * Restyles the standard TextCell view for ExtendedTextCell. The row gets the cell's AutomationId
 * as its ContentDescription, a white background and the cell's FontSize on each text line, after
 * which a non-empty second line is set to 17 sp black.
 */
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;
using VisionExchangeApp.Controls;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.ExportRenderer(typeof(ExtendedTextCell), typeof(VisionExchangeApp.Renderers.ExtendedTextCellRenderer))]

namespace VisionExchangeApp.Renderers
{
    public class ExtendedTextCellRenderer : TextCellRenderer
    {
        protected override Android.Views.View GetCellCore(Xamarin.Forms.Cell item, Android.Views.View convertView, ViewGroup parent, Context context)
        {
            // ExtendedTextCellインスタンスの取得
            var exTextCell = item as ExtendedTextCell;

            // セルのViewを取得
            var view = base.GetCellCore(item, convertView, parent, context) as BaseCellView;

            // IDからUiTest用のIDを取得した値を設定
            // (例：ExEntryCellSample_Value_Label)
            if (view != null)
            {
                view.ContentDescription = item.AutomationId;
            }

            // セルのViewの2番目の子がテキスト表示用のLinearLayout
            var groupLayout = view as LinearLayout;

            if (groupLayout != null)
            {
                LinearLayout layout = groupLayout.GetChildAt(1) as LinearLayout;

                if (layout != null)
                {
                    // Trace for two lines with FontSize 14: at i = 0 the first line becomes 14 and
                    // the second 17; at i = 1 the second becomes 14 and then 17 again. A non-empty
                    // second line therefore ends at 17 sp, while an empty one keeps 14.
                    for (int i = 0; i < layout.ChildCount; i++)
                    {
                        var labelView = layout.GetChildAt(i) as TextView;

                        if (labelView != null)
                        {
                            groupLayout.SetBackgroundColor(Xamarin.Forms.Color.FromHex("#FFFFFF").ToAndroid());
                            labelView.SetTextSize(ComplexUnitType.Sp, (float)exTextCell.FontSize);
                        }

                        // Child 1 is read again on each pass and cast directly, so the layout
                        // needs a TextView there.
                        var contentTextView = (TextView)layout.GetChildAt(1);

                        if (contentTextView != null && contentTextView.Text != string.Empty)
                        {
                            contentTextView.SetTextSize(ComplexUnitType.Sp, 17);
                            contentTextView.SetTextColor(Xamarin.Forms.Color.FromHex("#000000").ToAndroid());
                        }
                    }
                }
            }

            return groupLayout;
        }
    }
}
