/*
 * Exposes a read-write Setting object, Save, and Initialize taking a name and a path.
 */
using VisionExchangeApp.Models.Services.VisionExchangeAPI.Data;

namespace VisionExchangeApp.Services.Configuration
{
    public interface ISettingService
    {
        Setting Settings { get; set; }
        void Save();
        void Initialize(string name, string path);
    }
}
