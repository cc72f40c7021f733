using Android.Webkit;

namespace VisionExchangeApp.Renderers
{
    /// <summary>
    /// A WebView shows the page's JavaScript dialogs only while it has a chrome client; the base
    /// class's default handling is all that is needed.
    /// </summary>
    public class CustomWebChromeClient : WebChromeClient
    {
    }
}
