using Android.Content.PM;

namespace VisionExchangeApp.Infrastructures.Messenger
{
    /// <summary>
    /// The user's answer to a runtime permission request.
    /// </summary>
    public class PermissionResultMessage
    {
        public string[] permissions { get; set; }
        public Permission[] grantResults { get; set; }
    }
}
