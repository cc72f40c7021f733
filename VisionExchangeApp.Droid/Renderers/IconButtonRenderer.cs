using System;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AViews = Android.Views;
using VisionExchangeApp.Controls;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.ExportRenderer(typeof(TransparentButton), typeof(VisionExchangeApp.Renderers.IconButtonRenderer))]

namespace VisionExchangeApp.Renderers
{
    /// <summary>
    /// Buttonのレンダラークラス
    /// </summary>
    public class IconButtonRenderer : ButtonRenderer
    {
        /// <summary>
        /// 登録中のタッチイベントハンドラ (要素が替わったら外す)
        /// </summary>
        private EventHandler<AViews.View.TouchEventArgs> _touchHandler;

        public IconButtonRenderer(Context context) : base(context)
        {

        }

        /// <summary>
        /// 描画時処理（オーバーライド）
        /// </summary>
        /// <param name="e">イベント引数</param>
        protected override void OnElementChanged(Xamarin.Forms.Platform.Android.ElementChangedEventArgs<Xamarin.Forms.Button> e)
        {
            // 標準の処理を実施
            base.OnElementChanged(e);

            // IconButtonインスタンスの取得
            var iconButton = e.NewElement as TransparentButton;

            // IconButtonでない場合は、処理終了
            if (iconButton == null)
                return;

            // 標準ボタンの取得
            var button = Control as Button;

            // 変更要求があった項目に合わせ設定変更を行う
            // The previous element's handler is removed, so only the current element is pressed.
            if (_touchHandler != null)
            {
                button.Touch -= _touchHandler;
            }
            _touchHandler = (object sender , AViews.View.TouchEventArgs args) =>
            {
                // Down presses; Up and Cancel release. Move reaches neither OnPressed nor
                // OnReleased.
                if (args.Event.Action == AViews.MotionEventActions.Down)
                {
                    iconButton.OnPressed();
                }
                else if (args.Event.Action == AViews.MotionEventActions.Up || args.Event.Action == AViews.MotionEventActions.Cancel)
                {
                    iconButton.OnReleased();
                }
                // Left unhandled so the native button still processes the touch and raises its
                // click.
                args.Handled = false;
            };
            button.Touch += _touchHandler;
        }
    }
}
