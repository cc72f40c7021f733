/*
 * Settings for one mirroring target. ScreenId is typed as object, so a value of any type can be
 * stored there.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace VisionExchangeApp.Services.Mirroring
{
    public class MirroringSetting
    {
        public string Name { get; set; }

        public string IPAddress { get; set; }


        public object ScreenId { get; set; }


        public string DeviceType { get; set; }
    }
}
