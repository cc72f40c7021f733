#region

using System;
using System.Runtime.InteropServices;

#endregion

namespace VisionExchangeApp.Infrastractures.Rtp
{
    /// <summary>
    /// ビットレート更新要求コールバック
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void RequestUpdateBitRateCallback(int bitRate, IntPtr arg);
}
