/*
 * Renders RadioCellButton as a left-aligned native button whose ContentDescription follows its
 * checked state. The renderer subscribes to the element's PropertyChanged, moves the subscription
 * when the element changes and removes it on dispose. Every property change then sets
 * ContentDescription to CheckedVoiceText or UncheckedVoiceText.
 */
using System.ComponentModel;
using Android.Content;
using Android.Views;
using Android.Widget;
using VisionExchangeApp.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.ExportRenderer(typeof(RadioCellButton), typeof(VisionExchangeApp.Renderers.RadioCellButtonRenderer))]

namespace VisionExchangeApp.Renderers
{
    /// <summary>
    /// Buttonのレンダラークラス
    /// </summary>
    public class RadioCellButtonRenderer : ButtonRenderer
    {
        public RadioCellButtonRenderer(Context context) : base(context)
        {

        }

        /// <summary>
        /// 描画時処理（オーバーライド）
        /// </summary>
        /// <param name="e">イベント引数</param>
        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.Button> e)
        {
            // 標準の処理を実施
            base.OnElementChanged(e);

            // 左寄せ
            var control = Control as Android.Widget.Button;
            if (control != null)
            {
                // Left alignment with vertical centring replaces the native button's centred text.
                control.Gravity = GravityFlags.CenterVertical | GravityFlags.Left;
            }

            // プロパティ変更イベントの登録
            SetPropertyChangedEvent(e.NewElement, e.OldElement);
        }

        /// <summary>
        /// 破棄時処理: 要素がこのレンダラーを呼ばないようにイベントハンドラを外す
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Passing the current Element as the old one and null as the new one only
                // unsubscribes.
                SetPropertyChangedEvent(null, Element);
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// プロパティ変更イベントの登録処理
        /// </summary>
        /// <param name="newElement">新規ボタン値</param>
        /// <param name="oldElement">旧ボタン値</param>
        private void SetPropertyChangedEvent(Xamarin.Forms.Button newElement, Xamarin.Forms.Button oldElement)
        {
            // The same element in and out is a no-op, so no handler is added twice; otherwise the
            // old element is unsubscribed before the new one is subscribed.
            if (newElement != oldElement)
            {
                if (oldElement != null)
                {
                    // 未使用のイベントハンドラは削除
                    oldElement.PropertyChanged -= OnElementPropertyChanged;
                }

                if (newElement != null)
                {
                    // イベントハンドラ
                    newElement.PropertyChanged += OnElementPropertyChanged;
                }
            }
        }

        /// <summary>
        /// ボタンのプロパティ変更時の処理
        /// </summary>
        /// <param name="sender">送信元</param>
        /// <param name="e">イベント引数</param>
        private void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Any property, not only IsChecked, triggers a refresh. The sender is cast to
            // RadioCellButton, which requires the element to be one.
            SetVoiceOverText(Control, sender as RadioCellButton);
        }

        /// <summary>
        /// 読み上げ用テキストの設定処理
        /// </summary>
        /// <param name="button">対象のボタン</param>
        /// <param name="radioCellButton">RadioCellButton</param>
        private void SetVoiceOverText(Android.Widget.Button button, RadioCellButton radioCellButton)
        {
            // For example, with IsChecked true the reader hears CheckedVoiceText; after it turns
            // false, the next property change sets UncheckedVoiceText.
            if(radioCellButton.IsChecked)
            {
                button.ContentDescription = radioCellButton.CheckedVoiceText;
                return;
            }
            button.ContentDescription = radioCellButton.UncheckedVoiceText;
        }
    }
}
