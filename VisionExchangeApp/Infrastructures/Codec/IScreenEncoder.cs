/*
 * Extends the video encoder contract with selecting a screen by string identifier, an asynchronous
 * permission check returning a bool, and five events for screen state, pointer, lock, power and
 * encoder rate changes.
 */
using System;
using System.Threading.Tasks;
using VisionExchangeApp.Models.Infrastructures.Codec;

namespace VisionExchangeApp.Infrastructures.Codec
{
    public interface IScreenEncoder : IVideoEncoder
    {
        void SetScreen(string screenId);
        Task<bool> CheckPermissionTaskAsync();

        event EventHandler<ScreenStateChangedEventArgs> ScreenStateChanged;
        event EventHandler<ScreenPointerChangedEventArgs> ScreenPointerChanged;
        event EventHandler<ScreenLockStateChangedEventArgs> ScreenLockStateChanged;
        event EventHandler<ScreenPowerStateChangedEventArgs> ScreenPowerStateChanged;
        event EventHandler<ScreenEncoderRateChangedEventArgs> ScreenEncoderRateChanged;
    }
}
