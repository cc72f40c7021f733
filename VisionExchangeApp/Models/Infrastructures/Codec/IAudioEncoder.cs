/*
 * Audio encoder contract: asynchronous start and stop, raw data pushed as pointer, 64-bit length
 * and timestamp, output through Encoded, session state passed to Update.
 */
using System;
using System.Threading.Tasks;

namespace VisionExchangeApp.Models.Infrastructures.Codec
{
    public interface IAudioEncoder
    {
        event EventHandler<AudioDataEncodedEventArgs> Encoded;

        Task StartTaskAsync();
        Task StopTaskAsync();

        void PushAudioData(IntPtr data, ulong dataLength, ulong timestamp);
        void Update(MediaServiceSessionState state);
        
    }
}
