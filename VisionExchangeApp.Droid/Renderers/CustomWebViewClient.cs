/*
 * Links page JavaScript in an Android WebView to native code in both directions. When a page
 * finishes loading, CustomWebViewClient defines functions on window['VEApp'] that forward to the
 * object registered as JSBridge, and marks the CustomWebView as loaded. JSBridge receives those
 * calls, stores warning choices through IConfigurationService and maps page names onto the view's
 * ControllerPageState. It answers by running script such as setMirroringSessionId or
 * showMirroringWarn in the page, and it pushes mirroring state changes in by calling
 * onMirroringStateChanged. Both classes hold the renderer or view only weakly, so they skip the
 * view work once it has been collected.
 */
using System;
using System.Timers;
using Android.Graphics;
using Android.OS;
using Android.Webkit;
using Java.Interop;
using VisionExchangeApp.Controls;
using VisionExchangeApp.Models.Services.Mirroring;
using VisionExchangeApp.Services.Configuration;
using VisionExchangeApp.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace VisionExchangeApp.Renderers
{
    public class CustomWebViewClient : WebViewClient
    {
        /// <summary>
        /// Weak so that the native client, which the WebView keeps, does not keep the renderer
        /// alive. If the renderer is gone, page loads are only passed to the base class.
        /// </summary>
        readonly WeakReference<CustomWebViewRenderer> _renderer;

        public CustomWebViewClient(CustomWebViewRenderer renderer) => _renderer = new WeakReference<CustomWebViewRenderer>(renderer);

        public override void OnPageFinished(Android.Webkit.WebView view, string url)
        {
            // The functions are redefined on every finished load because each new page gets a
            // fresh window. Each one wraps a call on window.JSBridge, the name under which the
            // renderer registers the bridge. window['VEApp'] must already exist in the page, or
            // the assignments fail.
            if (_renderer.TryGetTarget(out var customWebViewRenderer))
            {
                // js bridge initialize
                customWebViewRenderer.CallJavaScript("window['VEApp'].onPageTransition=function(page){window.JSBridge.onPageTransition(page);}");
                customWebViewRenderer.CallJavaScript("window['VEApp'].setShowMirroringWarn=function(isShow){window.JSBridge.setShowMirroringWarn(isShow);}");
                customWebViewRenderer.CallJavaScript("window['VEApp'].mightShowMirroringWarn=function(){window.JSBridge.mightShowMirroringWarn();}");
                customWebViewRenderer.CallJavaScript("window['VEApp'].setLyncWarnAgain=function(isDoNotShowAgain){window.JSBridge.setLyncWarnAgain(isDoNotShowAgain);}");
                customWebViewRenderer.CallJavaScript("window['VEApp'].requestMirroringSessionId=function(){window.JSBridge.requestMirroringSessionId();}");

                // IsLoaded is set only when the renderer's element is a CustomWebView; other
                // WebView elements just get the scripts.
                if (customWebViewRenderer.Element is CustomWebView customWebView)
                {
                    customWebView.IsLoaded = true;
                }
            }
            base.OnPageFinished(view, url);
        }

        /// <summary>
        /// Passes SSL errors straight to the base WebViewClient handling.
        /// </summary>
        public override void OnReceivedSslError(Android.Webkit.WebView view, SslErrorHandler handler, Android.Net.Http.SslError error) => base.OnReceivedSslError(view, handler, error);
    }

    public class JSBridge : Java.Lang.Object
    {
        /// <summary>
        /// Weak for the same reason as the client's renderer reference; the methods that touch the
        /// view check it first.
        /// </summary>
        private readonly WeakReference<CustomWebView> _customWebView;
        private IConfigurationService _configurationService;
        private IScreenMirroringService _screenMirroringService;

        public JSBridge (CustomWebView webview,
                         IConfigurationService configurationService,
                         IScreenMirroringService screenMirroringService)
        {
            _customWebView = new WeakReference<CustomWebView>(webview);
            _configurationService = configurationService;
            _screenMirroringService = screenMirroringService;
            // This handler is detached once the element is gone (the service keeps the bridge
            // reachable, so the finalizer alone never runs).
            _screenMirroringService.StateChanged += ScreenMirroringService_StateChanged;
        }

        /// <summary>
        /// Runs on the main thread, then posts the script call to the WebView's own queue. If the
        /// view has been collected, the handler unsubscribes itself, so the service stops holding
        /// the bridge.
        /// </summary>
        private void ScreenMirroringService_StateChanged(object sender, System.EventArgs e)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                if (_customWebView.TryGetTarget(out var target))
                {
                    var webkitWebview = (Android.Webkit.WebView)target.NativeWebView;
                    webkitWebview.Post(() =>
                    {
                        webkitWebview.EvaluateJavascript("window['VEApp'].onMirroringStateChanged();", null);
                    });
                }
                else
                {
                    _screenMirroringService.StateChanged -= ScreenMirroringService_StateChanged;
                }
            });
        }

        /// <summary>
        /// Export sets the Java method name the page calls, and JavascriptInterface exposes it to
        /// script. Such calls arrive on a WebView background thread, which is why the methods that
        /// run script post it to the WebView first.
        /// </summary>
        [JavascriptInterface]
        [Export("onPageTransition")]
        public void OnPageTransition(string page)
        {
            if (_customWebView != null && _customWebView.TryGetTarget(out var target))
            {
                // Enum.TryParse is case sensitive. A name that does not match, or null, leaves
                // state at the enum's default value, and that value is still assigned.
                Enum.TryParse(page, out ControllerPageState state);
                target.ControllerPageState = state;
            }
        }

        [JavascriptInterface]
        [Export("setShowMirroringWarn")]
        public void SetShowMirroringWarn(string isShow)
        {
            // The string is stored as sent. MightShowMirroringWarn reads the same key and treats
            // only an empty value or "true" as show.
            _configurationService.Set("ShowMirroringWran", isShow);
        }

        [JavascriptInterface]
        [Export("setLyncWarnAgain")]
        public void SetLyncWarnAgain(string isDoNotShowAgain)
        {
            // Stored as sent under its own key; nothing in this class reads it back.
            _configurationService.Set("DoNotShowAgainLyncWarn", isDoNotShowAgain);
        }

        [JavascriptInterface]
        [Export("requestMirroringSessionId")]
        public void RequestMirroringSessionId()
        {
            if (_customWebView.TryGetTarget(out var target))
            {
                var webkitWebview = (Android.Webkit.WebView)target.NativeWebView;

                // The id is read inside the posted action and placed between single quotes in the
                // script, so a session id of abc123 runs setMirroringSessionId('abc123').
                webkitWebview.Post(() =>
                {
                    var sessionId = _screenMirroringService.GetSessionId();
                    webkitWebview.EvaluateJavascript($"javascript:window['VEApp'].setMirroringSessionId('{sessionId}');", null);
                });
            }
        }

        [JavascriptInterface]
        [Export("mightShowMirroringWarn")]
        public void MightShowMirroringWarn()
        {
            var showMirroringWarnState = _configurationService.Get<string>("ShowMirroringWran");
            // A missing or empty value counts as true, so the warning shows until the page stores
            // something other than "true", such as "false".
            if (string.IsNullOrEmpty(showMirroringWarnState) || showMirroringWarnState == "true")
            {
                if (_customWebView.TryGetTarget(out var target))
                {
                    var webkitWebview = (Android.Webkit.WebView)target.NativeWebView;

                    // LoadUrl with a javascript: URL runs the call in the page that is currently
                    // loaded.
                    webkitWebview.Post(() =>
                    {
                        webkitWebview.LoadUrl($"javascript:window['VEApp'].showMirroringWarn();");
                    });
                }
            }
        }

        /// <summary>
        /// Finalizer fallback that unsubscribes from the mirroring service.
        /// </summary>
        ~JSBridge()
        {
            _screenMirroringService.StateChanged -= ScreenMirroringService_StateChanged;
        }
    }
}
