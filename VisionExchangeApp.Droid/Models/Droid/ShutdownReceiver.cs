/*
 * Finds the mirroring and API services by key in the running Forms application's resources, so
 * shutdown acts on whatever instances are stored under those keys, and flushes the log last.
 */
using Android.Content;
using Serilog;
using VisionExchangeApp.Models.Services.Mirroring;
using VisionExchangeApp.Services.VisionExchangeAPI;

namespace VisionExchangeApp.Models.Droid
{
    /// <summary>
    /// When the phone shuts down, stops mirroring, signs out of the device and flushes the log.
    /// </summary>
    public class ShutdownReceiver : BroadcastReceiver
    {
        public override void OnReceive(Context context, Intent intent)
        {
            // With no running Forms application this is null, the service steps are skipped, and
            // the log is still flushed.
            var resources = Xamarin.Forms.Application.Current?.Resources;
            if (resources != null)
            {
                if (resources.TryGetValue("MirroringService", out var mirroring))
                {
                    (mirroring as IScreenMirroringService)?.StopTaskAsync();
                }
                if (resources.TryGetValue("VisionExchangeService", out var api))
                {
                    (api as IVisionExchangeService)?.Close();
                }
            }
            Log.CloseAndFlush();
        }
    }
}
