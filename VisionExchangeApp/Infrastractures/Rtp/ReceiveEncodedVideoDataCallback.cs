#region

using System;
using System.Runtime.InteropServices;

#endregion

namespace VisionExchangeApp.Infrastractures.Rtp
{
    /// <summary>
    /// エンコードビデオデータ受信コールバック
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void ReceiveEncodedVideoDataCallback(IntPtr buffer, int bufferSize, ulong timestamp, IntPtr arg);
}
