#region

using System;
using System.Runtime.InteropServices;

#endregion

namespace VisionExchangeApp.Infrastractures.Rtp
{
    /// <summary>
    /// 送信情報通知コールバック
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void NotifyTransmitInformationCallback(ref RtpTransmitInformation info, IntPtr arg);
}
