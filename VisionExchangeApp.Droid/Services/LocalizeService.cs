using System.Globalization;

namespace VisionExchangeApp.Services
{
    /// <summary>
    /// The culture of the phone's language setting; the current culture when .NET does not know it.
    /// </summary>
    public class LocalizeService : ILocalizeService
    {
        public CultureInfo GetCurrentCultureInfo()
        {
            try
            {
                return new CultureInfo(Java.Util.Locale.Default.ToLanguageTag());
            }
            catch (CultureNotFoundException)
            {
                return CultureInfo.CurrentCulture;
            }
        }
    }
}
