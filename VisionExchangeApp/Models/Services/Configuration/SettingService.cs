/*
 * Holds the app's Setting and persists it as JSON. Initialize reads the file at path, falling back
 * to a default Setting on any error, and must run before Save, which writes back to that path
 * after creating its folder.
 */
using VisionExchangeApp.Models.Services.VisionExchangeAPI.Data;
using VisionExchangeApp.Services.Configuration;
using Newtonsoft.Json;
using Serilog;
using System.IO;
using System;

namespace VisionExchangeApp.Models.Services.Configuration
{
    public class SettingService : ISettingService
    {
        public Setting Settings {get; set;}
        
        ILogger _logger;
        string settingFilePath;
        public SettingService(ILogger logger)
        {
            _logger = logger;
        }

        #region ISettingService
        public void Initialize(string name, string path)
        {
            try
            {
                settingFilePath = path;
                Settings = JsonConvert.DeserializeObject<Setting>(File.ReadAllText(settingFilePath));
            }
            catch (Exception e)
            {
                // A missing file, an unreadable file and invalid JSON all end here.
                _logger.Error("Failed to find setting file", e);
                Settings = new Setting();
            }
        }

        public void Save()
        {
            // Clears the in-memory mirroring option and flag before every write, so mirroring is
            // never saved as enabled and is off after a save.
            Settings.MirroringOption = "";
            Settings.MirroringEnabled = false;
            CheckPath();
            File.WriteAllText(settingFilePath, JsonConvert.SerializeObject(Settings));
        }
        #endregion
        
        /// <summary>
        /// Creates the parent folder of the settings file when it does not exist.
        /// </summary>
        void CheckPath()
        {
            if(!Directory.Exists(Path.GetDirectoryName(settingFilePath)))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(settingFilePath));
            }
        }
    }
}
