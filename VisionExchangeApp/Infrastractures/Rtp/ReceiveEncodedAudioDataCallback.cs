#region

using System;
using System.Runtime.InteropServices;

#endregion

namespace VisionExchangeApp.Infrastractures.Rtp
{
    /// <summary>
    /// エンコードオーディオデータ受信コールバック
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void ReceiveEncodedAudioDataCallback(IntPtr buffer, int bufferSize, ulong timestamp, IntPtr arg);
}
