/*
 * Video encoder contract: start and Update take the same setting type, frames arrive as pointer,
 * 32-bit length and 64-bit timestamp, output comes through Encoded.
 */
using System;
using System.Threading.Tasks;

namespace VisionExchangeApp.Models.Infrastructures.Codec
{
    public interface IVideoEncoder
    {
        event EventHandler<VideoDataEncodedEventArgs> Encoded;

        Task StartTaskAsync(VideoEncoderSetting setting);
        Task StopTaskAsync();        

        void PublishIFrame();
        void Update(VideoEncoderSetting setting);
        void PushVideoData(IntPtr data, Int32 dataLength, UInt64 timestamp);
        
    }
}
