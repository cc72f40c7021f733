using Android.App;
using Android.Content;
using Android.OS;

namespace VisionExchangeApp.Models.Droid
{
    /// <summary>
    /// Runs while signed in, so that the system keeps the process and its session alive in the
    /// background; Android ends the foreground state when the service is stopped.
    /// </summary>
    [Service]
    public class ForegroundService : Service
    {
        private const int NotificationId = 1;

        public override IBinder OnBind(Intent intent)
        {
            return null;
        }

        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            var title = ApplicationInfo.LoadLabel(PackageManager);
            StartForeground(NotificationId, VisionExchangeApp.Services.NotificationService.Build(this, title, string.Empty, string.Empty));
            return StartCommandResult.NotSticky;
        }
    }
}
