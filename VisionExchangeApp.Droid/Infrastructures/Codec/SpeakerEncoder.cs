/*
 * Audio encoder that reports no speaker, completes start and stop immediately, ignores speaker
 * selection and state updates, throws NotSupportedException for pushed audio, and never raises
 * Encoded.
 */
using System;
using System.Threading.Tasks;
using VisionExchangeApp.Models.Infrastructures.Codec;

namespace VisionExchangeApp.Infrastructures.Codec
{
    public class SpeakerEncoder : ISpeakerEncoder, IAudioEncoder
    {
        public bool IsSpeakerExist() => false;
        public void PushAudioData(IntPtr data, ulong dataLength, ulong timestamp)
        {
            throw new NotSupportedException();
        }
        public event EventHandler<AudioDataEncodedEventArgs> Encoded = (e, o) => { };
        public void SetSpeaker(string speakerId)
        {
        }

        public Task StartTaskAsync()
        {
            return Task.FromResult(0);
        }

        public Task StopTaskAsync()
        {
            return Task.FromResult(0);
        }
        public void Update(MediaServiceSessionState state)
        {
        }
    }
}
