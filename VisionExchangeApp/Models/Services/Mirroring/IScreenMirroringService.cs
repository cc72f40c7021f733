/*
 * StartTaskAsync takes a setting and reports Success, Error or Canceled, StopTaskAsync returns a
 * bool, and StateChanged signals changes of State. Screen and speaker are chosen by string
 * identifier. In ScreenMirroringServiceState, Error is -1, so Stopped is 0 and the default.
 */
using System;
using System.Threading.Tasks;
using VisionExchangeApp.Infrastructures.Codec;

namespace VisionExchangeApp.Models.Services.Mirroring
{
    public interface IScreenMirroringService
    {
        Task<ScreenMirroringResult> StartTaskAsync(MirroringServiceSetting setting);
        Task<bool> StopTaskAsync();

        event EventHandler StateChanged;
        event EventHandler<ScreenEncoderRateChangedEventArgs> EncoderRateChanged;

        void SetScreen(string screenId);
        void SetSpeaker(string speakerId);
        string GetSessionId();
        string ProtocolVersion { get; }
        string GetServiceId();
        ScreenMirroringServiceState State { get; }
        bool IsSoundDeviceExist();
    }

    public enum ScreenMirroringResult
    {
        Success,
        Error,
        Canceled
    }

    public enum ScreenMirroringServiceState
    {
        Stopped,
        Stopping,
        Starting,
        Started,
        Error = -1
    }
}
