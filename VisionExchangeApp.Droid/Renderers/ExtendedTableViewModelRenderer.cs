/*
 * Restyles rows of a TableView built by ExtendedTableViewRenderer. Only rows whose cell is exactly
 * TextCell get a grey, 13 sp, padded header text and a light grey underline; other rows are
 * returned as the base built them.
 */
using Android.Content;
using Android.Util;
using Android.Views;
using AGraphics = Android.Graphics;
using Android.Widget;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace VisionExchangeApp.Renderers
{
    /// <summary>
    /// TableViewModel用のレンダラークラス
    /// </summary>
    public class ExtendedTableViewModelRenderer : TableViewModelRenderer
    {
        public ExtendedTableViewModelRenderer(Context context, Android.Widget.ListView listView, TableView view) : base(context, listView, view)
        {
        }

        /// <summary>
        /// cellのViewインスタンスを取得する
        /// </summary>
        /// <param name="position">指定位置</param>
        /// <param name="convertView">View</param>
        /// <param name="parent">親のView</param>
        /// <returns>cellのViewインスタンス</returns>
        public override Android.Views.View GetView(int position, Android.Views.View convertView, ViewGroup parent)
        {
            // 標準rendererにViewを取得させる
            var view = base.GetView(position, convertView, parent);
            // The GetType comparison excludes any subclass of TextCell.
            if (GetCellForPosition(position).GetType() != typeof(TextCell))
            {
                return view;
            }

            LinearLayout linearLayout = (LinearLayout)view;
            // Path by position: the row's first child, then that child's second child, then its
            // first child is the text. The casts throw if the layout differs.
            TextView headerTextView = (TextView)((LinearLayout)((LinearLayout)linearLayout.GetChildAt(0)).GetChildAt(1))
                .GetChildAt(0);
            var headerTextColor = Xamarin.Forms.Color.FromHex("#222222").ToAndroid();
            headerTextColor.A = 171; // 67% Of 255
            headerTextView.SetTextColor(headerTextColor);
            headerTextView.SetTextSize(ComplexUnitType.Sp, 13);
            // SetPadding takes pixels, not sp: 45 on the left and 30 on top.
            headerTextView.SetPadding(45, 30, 0, 0);
            // 横線
            var underline = linearLayout.GetChildAt(1);
            underline.SetBackgroundColor(Xamarin.Forms.Color.FromHex("#C8C7CC").ToAndroid());

            return view;
        }
    }
}
