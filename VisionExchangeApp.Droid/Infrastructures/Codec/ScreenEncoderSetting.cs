/*
 * Static device checks for the encoder: CanUseDefaultCodec is false only when Build.Brand and
 * Build.Model both match one fixed pair exactly, and SwCodecName returns a fixed software encoder
 * name.
 */
using Android;
using Android.OS;
using Android.Util;
using Java.IO;
using Java.Nio;

namespace VisionExchangeApp.Infrastructures.Codec
{
    public class ScreenEncoderSetting
    {
        public static bool CanUseDefaultCodec
        {
            get { return !CanNotUseHWCodec; }
        }
        public static string SwCodecName
        {
            get
            {
                return "OMX.google.h264.encoder";
            }
        }

        private static bool CanNotUseHWCodec
        {
             get
            {
                return Build.Brand == "Sony" && Build.Model == "F5122";
            }
        }
    }
}
