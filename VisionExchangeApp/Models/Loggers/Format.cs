/*
 * Implements IFormatProvider; GetFormat throws NotImplementedException whatever type is asked for.
 */
using System;

namespace VisionExchangeApp.Models.Loggers
{
    public class Format : IFormatProvider
    {
        public object GetFormat(Type formatType)
        {
            throw new NotImplementedException();
        }
    }
}
