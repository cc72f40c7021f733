/*
 * Audio encoder adding speaker selection by string identifier and an existence check.
 */
using VisionExchangeApp.Models.Infrastructures.Codec;

namespace VisionExchangeApp.Infrastructures.Codec
{
    public interface ISpeakerEncoder : IAudioEncoder
    {
        void SetSpeaker(string speakerId);
        bool IsSpeakerExist();
    }
}
