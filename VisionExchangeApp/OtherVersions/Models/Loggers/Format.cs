/*
 * An IFormatProvider whose GetFormat returns null for every requested type, so it supplies no
 * formatter.
 */
using System;

namespace VisionExchangeApp.Models.Loggers
{
    /// <summary>
    /// カスタムのフォーマッタ
    /// </summary>
    public class Format : IFormatProvider
    {
        public object GetFormat(Type formatType)
        {
            return null;
        }
    }
}
