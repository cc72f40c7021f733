// Stand-in for Android.Webkit: a WebView that fetches pages over HTTP(S) and keeps the scripts and interfaces it is given.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Security.Authentication;
using System.Threading.Tasks;
using Android.Content;

namespace Android.Webkit
{
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class JavascriptInterfaceAttribute : Attribute
    {
    }

    public interface IValueCallback : Runtime.IJavaObject
    {
    }

    public class SslErrorHandler : Java.Lang.Object
    {
    }

    public class WebViewClient : Java.Lang.Object
    {
        public virtual void OnPageFinished(WebView view, string url)
        {
        }

        public virtual void OnReceivedSslError(WebView view, SslErrorHandler handler, Net.Http.SslError error)
        {
        }
    }

    public class WebChromeClient : Java.Lang.Object
    {
    }

    /// <summary>
    /// LoadUrl fetches the page on a background thread (normal certificate check), then calls the
    /// client's OnPageFinished on the main loop. Scripts are not run: they are kept in
    /// <see cref="EvaluatedScripts"/>.
    /// </summary>
    public class WebView : Views.ViewGroup
    {
        private static readonly HttpClient _http = new HttpClient();
        private WebViewClient _client = new WebViewClient();

        public WebView(Context context) : base(context) { }

        public string Url { get; private set; }

        /// <summary>Every script evaluated or loaded as a javascript: URL, in order.</summary>
        public List<string> EvaluatedScripts { get; } = new List<string>();

        /// <summary>The objects added with AddJavascriptInterface, by name.</summary>
        public Dictionary<string, Java.Lang.Object> JavascriptInterfaces { get; } = new Dictionary<string, Java.Lang.Object>();

        public void ClearCache(bool includeDiskFiles)
        {
        }

        public void SetWebViewClient(WebViewClient client) => _client = client;

        public void SetWebChromeClient(WebChromeClient client)
        {
        }

        public void AddJavascriptInterface(Java.Lang.Object obj, string interfaceName) => JavascriptInterfaces[interfaceName] = obj;

        public void EvaluateJavascript(string script, IValueCallback resultCallback)
        {
            lock (EvaluatedScripts) EvaluatedScripts.Add(script);
        }

        public void LoadUrl(string url)
        {
            if (url.StartsWith("javascript:", StringComparison.Ordinal))
            {
                EvaluateJavascript(url, null);
                return;
            }
            Url = url;
            Task.Run(async () =>
            {
                try
                {
                    await _http.GetStringAsync(url);
                    Console.WriteLine("[webview] loaded " + url);
                }
                catch (HttpRequestException ex) when (ex.InnerException is AuthenticationException)
                {
                    Console.WriteLine("[webview] certificate error " + url + ": " + ex.InnerException.Message);
                    Post(() => _client.OnReceivedSslError(this, new SslErrorHandler(), new Net.Http.SslError()));
                }
                catch (Exception ex)
                {
                    Console.WriteLine("[webview] load failed " + url + ": " + ex.Message);
                }
                Post(() => _client.OnPageFinished(this, url));
            });
        }
    }
}
