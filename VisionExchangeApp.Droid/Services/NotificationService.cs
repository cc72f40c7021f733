using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content;

namespace VisionExchangeApp.Services
{
    /// <summary>
    /// Local notifications on the app's one notification channel.
    /// </summary>
    public class NotificationService : INotificationService
    {
        private const string ChannelId = "VisionExchangeApp";
        private const int RequestId = 100;

        private static NotificationManager Manager => (NotificationManager)Application.Context.GetSystemService(Context.NotificationService);

        public void Regist()
        {
            var name = Application.Context.ApplicationInfo.LoadLabel(Application.Context.PackageManager);
            Manager.CreateNotificationChannel(new NotificationChannel(ChannelId, name, NotificationImportance.Default));
        }

        /// <summary>
        /// Posts the notification timeInterval seconds from now.
        /// </summary>
        public void AddRequest(string title, string subTitle, string body, double timeInterval = 1)
        {
            var notification = Build(Application.Context, title, subTitle, body);
            Task.Delay(TimeSpan.FromSeconds(timeInterval)).ContinueWith(_ => Manager.Notify(RequestId, notification));
        }

        public void RemoveRequest()
        {
            Manager.Cancel(RequestId);
        }

        /// <summary>
        /// A notification on the app's channel; the channel is made by Regist at the app's start.
        /// </summary>
        internal static Notification Build(Context context, string title, string subTitle, string body)
        {
            return new Notification.Builder(context, ChannelId)
                .SetSmallIcon(Android.Resource.Drawable.IcDialogInfo)
                .SetContentTitle(title)
                .SetSubText(subTitle)
                .SetContentText(body)
                .Build();
        }
    }
}
