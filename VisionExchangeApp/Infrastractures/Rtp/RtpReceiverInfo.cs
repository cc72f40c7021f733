/*
 * Sequential, 4-byte-packed layout of four port numbers plus audio/video and QoS modes; every
 * field is private to the struct.
 */
using System.Runtime.InteropServices;

namespace VisionExchangeApp.Infrastractures.Rtp
{
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct RtpReceiverInfo
    {
        int VideoRtpPort;          
        int VideoRtcpPort;                       
        int AudioRtpPort;         
        int AudioRtcpPort;        
        RtpAudioVideoMode AudioVideoMode;    
        RtpQosMode QosMode;      
    }
}
