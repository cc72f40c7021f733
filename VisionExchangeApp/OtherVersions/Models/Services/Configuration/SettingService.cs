/*
 * Holds application settings read from a JSON file and writes them back. Initialize must run
 * first: it records the path and deserializes the file, and if reading or parsing fails it logs
 * the error and starts from a default Setting. Save clears the mirroring fields, creates the
 * file's folder when it is missing, and overwrites the whole file with the serialized settings.
 */
using Newtonsoft.Json;
using Serilog;
using System;
using System.IO;

using VisionExchangeApp.Services.Configuration;

using DataProvider = VisionExchangeApp.Models.Services.VisionExchangeAPI.Data;


namespace VisionExchangeApp.Models.Services.Configuration
{
    /// <summary>
    /// 設定を保持するクラス
    /// </summary>
    public class SettingService : ISettingService
    {
        private ILogger _logger;

        private string settingFilePath;

        public DataProvider.Setting Settings { get; set; }

        public SettingService(ILogger logger)
        {
            _logger = logger;
        }

        public void Initialize(string name, string path)
        {
            try
            {
                settingFilePath = path;
                Settings = JsonConvert.DeserializeObject<DataProvider.Setting>(File.ReadAllText(settingFilePath));
            }
            catch (Exception e)
            {
                _logger.Error(e, "Failed to find setting file");
                Settings = new DataProvider.Setting();
            }
        }

        public void Save()
        {
            // The mirroring values are reset before every save, so whatever they held in memory is
            // never written to the file.
            Settings.MirroringOption = "";
            Settings.MirroringEnabled = false;
            CheckPath();
            File.WriteAllText(settingFilePath, JsonConvert.SerializeObject(Settings));
        }

        private void CheckPath()
        {
            if(!Directory.Exists(Path.GetDirectoryName(settingFilePath)))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(settingFilePath));
            }
        }
    }
}
