/*
 * An int, then a 64-character ANSI buffer held inline, packed to 4 bytes. Token keeps at most 63
 * characters plus the terminator.
 */
#region

using System.Runtime.InteropServices;

#endregion

namespace VisionExchangeApp.Infrastractures.Rtp
{
    /// <summary>
    /// RTPヘッダ拡張で送るクレデンシャル
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 4)]
    public struct RtpCredencial
    {
        public int Ssrc;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string Token;
    }
}
