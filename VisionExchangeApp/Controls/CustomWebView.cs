using System;
using VisionExchangeApp.ViewModels;
using Xamarin.Forms;

namespace VisionExchangeApp.Controls
{
    /// <summary>
    /// WebView for the controller page. Its renderer loads Uri, hands back CallJavaScript and keeps
    /// the native view in NativeWebView; the page's scripts set IsLoaded and ControllerPageState.
    /// </summary>
    public class CustomWebView : WebView
    {
        public static readonly BindableProperty UriProperty =
            BindableProperty.Create(nameof(Uri), typeof(Uri), typeof(CustomWebView));

        public static readonly BindableProperty CallJavaScriptProperty =
            BindableProperty.Create(nameof(CallJavaScript), typeof(Action<string>), typeof(CustomWebView));

        public static readonly BindableProperty IsLoadedProperty =
            BindableProperty.Create(nameof(IsLoaded), typeof(bool), typeof(CustomWebView), false);

        public static readonly BindableProperty ControllerPageStateProperty =
            BindableProperty.Create(nameof(ControllerPageState), typeof(ControllerPageState), typeof(CustomWebView), ControllerPageState.Loading);

        public Uri Uri
        {
            get => (Uri)GetValue(UriProperty);
            set => SetValue(UriProperty, value);
        }

        public Action<string> CallJavaScript
        {
            get => (Action<string>)GetValue(CallJavaScriptProperty);
            set => SetValue(CallJavaScriptProperty, value);
        }

        public bool IsLoaded
        {
            get => (bool)GetValue(IsLoadedProperty);
            set => SetValue(IsLoadedProperty, value);
        }

        public ControllerPageState ControllerPageState
        {
            get => (ControllerPageState)GetValue(ControllerPageStateProperty);
            set => SetValue(ControllerPageStateProperty, value);
        }

        /// <summary>
        /// The platform's web view, kept so that a later renderer reuses it.
        /// </summary>
        public object NativeWebView { get; set; }
    }
}
