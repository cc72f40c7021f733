#region

using System;
using System.Runtime.InteropServices;

#endregion

namespace VisionExchangeApp.Infrastractures.Rtp
{
    /// <summary>
    /// 受信情報通知コールバック
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void NotifyReceiveInformationCallback(ref RtpReceiveInformation info, IntPtr arg);
}
