/*
 * Async Start from a setting and synchronous Stop; RtpSessionState holds Connected and
 * Disconnected.
 */
using System.Threading.Tasks;

namespace VisionExchangeApp.Services.Mirroring
{
    public interface IMirroringService
    {
        Task Start(MirroringSetting setting);
        void Stop();
    }

    public enum RtpSessionState
    {
        Connected,
        Disconnected
    }
}
