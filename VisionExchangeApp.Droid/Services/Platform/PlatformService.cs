/*
 * Answers app and OS queries from the Android application context and starts other apps through
 * the current activity. A permission request is made on the current activity with
 * PermissionRequestCode. RequestPermission then waits on FormsMessenger for the
 * PermissionResultMessage that answers it.
 */
using System.Threading.Tasks;
using Android;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Plugin.CurrentActivity;
using VisionExchangeApp.Infrastructures.Messenger;
using VisionExchangeApp.Models.Services.Platform;

namespace VisionExchangeApp.Services.Platform
{
    /// <summary>
    /// App and OS facts, runtime permissions and links opened in other apps.
    /// </summary>
    public class PlatformService : IPlatformService
    {
        /// <summary>
        /// The request code that MainActivity answers with a PermissionResultMessage.
        /// </summary>
        internal const int PermissionRequestCode = 1000;
        private readonly FormsMessenger _messenger = new FormsMessenger();

        public string AppName => Application.Context.ApplicationInfo.LoadLabel(Application.Context.PackageManager);
        public string AppVersion => Application.Context.PackageManager.GetPackageInfo(Application.Context.PackageName, 0).VersionName;
        public string PlatformName => "Android";
        public string SystemVersion => Build.VERSION.Release;

        public void OpenStore(string url)
        {
            // A store link is opened like any other URL.
            OpenUrl(url);
        }

        public void OpenUrl(string url)
        {
            // This needs a current activity. ActionView lets the system choose the app that
            // handles the URI.
            CrossCurrentActivity.Current.Activity.StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse(url)));
        }

        public void ClearWebViewCache()
        {
            // A throwaway WebView is made only to call ClearCache(true). The true argument also
            // removes cached disk files, and this cache is shared by all of the app's WebViews.
            new Android.Webkit.WebView(Application.Context).ClearCache(true);
        }

        public bool CheckPermission(PermissionType permissionType)
        {
            return Application.Context.CheckSelfPermission(ToAndroid(permissionType)) == Permission.Granted;
        }

        public Task RequestPermission(PermissionType permissionType)
        {
            var answered = new TaskCompletionSource<bool>();
            // The subscription is made before the request, so an answer cannot arrive unheard. The
            // handler unsubscribes on the first message, so the task only says that an answer
            // came, not whether it was granted; CheckPermission tells that.
            _messenger.Subscribe<PermissionResultMessage>(this, (sender, message) =>
            {
                _messenger.Unsubscribe<PermissionResultMessage>(this);
                answered.TrySetResult(true);
            });
            CrossCurrentActivity.Current.Activity.RequestPermissions(new[] { ToAndroid(permissionType) }, PermissionRequestCode);
            return answered.Task;
        }

        private static string ToAndroid(PermissionType permissionType)
        {
            return Manifest.Permission.WriteExternalStorage;
        }
    }
}
