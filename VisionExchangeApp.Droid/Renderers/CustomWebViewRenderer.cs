/*
 * Renders CustomWebView with a native Android WebView that outlives its renderer. The first
 * renderer lets the base class create the control and installs CustomWebViewClient,
 * CustomWebChromeClient and a JSBridge. It then loads the element's Uri, gives the element a
 * CallJavaScript delegate and stores the control in the element's NativeWebView. A later renderer
 * for the same element reuses that stored control instead of reloading. Dispose disables and
 * detaches it, and ManageNativeControlLifetime keeps the base class from disposing it.
 */
using System;
using Android.Content;
using Android.Webkit;
using VisionExchangeApp.Controls;
using VisionExchangeApp.Models.Services.Mirroring;
using VisionExchangeApp.Services.Configuration;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.ExportRenderer(typeof(CustomWebView), typeof(VisionExchangeApp.Renderers.CustomWebViewRenderer))]

namespace VisionExchangeApp.Renderers
{
    public class CustomWebViewRenderer : WebViewRenderer
    {
        private CustomWebView _customWebView;
        private IConfigurationService _configurationService;
        private IScreenMirroringService _screenMirroringService;

        /// <summary>
        /// Both services come from application resources; as yields null when a key is missing or
        /// holds another type.
        /// </summary>
        public CustomWebViewRenderer(Context context) : base(context)
        {
            _configurationService = Xamarin.Forms.Application.Current.Resources["ConfigurationService"] as IConfigurationService;
            _screenMirroringService = Xamarin.Forms.Application.Current.Resources["MirroringService"] as IScreenMirroringService;
        }

        protected override void Dispose(bool disposing)
        {
            if (_customWebView != null)
            {
                var webkitWebView = (Android.Webkit.WebView)_customWebView.NativeWebView;
                webkitWebView.Focusable = false;
                webkitWebView.Enabled = false;
            }
            // Removing the child views detaches the kept WebView, so a later renderer can take it
            // as its own native control.
            this.RemoveAllViews();

            base.Dispose(disposing);
        }

        /// <summary>
        /// False once an element is attached, so base disposal leaves the shared WebView alive.
        /// </summary>
        protected override bool ManageNativeControlLifetime => _customWebView == null;

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.WebView> e)
        {
            // Only acts while no control is set, so repeated calls after setup change nothing.
            if (Control == null)
            {
                _customWebView = Element as CustomWebView;

                if (_customWebView == null) { return; }

                // The reused control keeps its page, clients and bridge; base.OnElementChanged is
                // not called and nothing is reloaded.
                if (_customWebView?.NativeWebView != null)
                {
                    // get saved instance
                    var webView = (Android.Webkit.WebView)_customWebView.NativeWebView;
                    webView.Focusable = true;
                    webView.FocusableInTouchMode = true;
                    webView.Enabled = true;
                    SetNativeControl(webView);
                }
                else
                {
                    base.OnElementChanged(e);
                    Control.SetWebChromeClient(new CustomWebChromeClient());
                    Control.SetWebViewClient(new CustomWebViewClient(this));

                    // Registered as JSBridge, the name that the scripts injected by
                    // CustomWebViewClient call.
                    Control.AddJavascriptInterface(
                        new JSBridge(
                            _customWebView,
                            _configurationService,
                            _screenMirroringService), "JSBridge");

                    if (e.NewElement != null)
                    {
                        _customWebView = e.NewElement as CustomWebView;
                        _customWebView.CallJavaScript = CallJavaScript;

                        Control.LoadUrl(_customWebView.Uri.AbsoluteUri);
                        _customWebView.NativeWebView = Control;
                    }
                }
            }
        }

        /// <summary>
        /// Evaluates js in the element's current WebView on the main thread, with a javascript:
        /// prefix. Does nothing if the element holds no Android WebView.
        /// </summary>
        public void CallJavaScript(string js)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                if (_customWebView?.NativeWebView is Android.Webkit.WebView webkitWebview)
                {
                    webkitWebview.EvaluateJavascript("javascript:" + js, null);
                }
            });
        }
    }
}
