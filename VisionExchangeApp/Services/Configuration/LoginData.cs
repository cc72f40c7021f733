/*
 * Plain record of a login: an IP address, a device name and a DateTime.
 */
using System;

namespace VisionExchangeApp.Services.Configuration
{
    public class LoginData
    {
        public string IPAddress { get; set; }
        public string DeviceName { get; set; }
        public DateTime DateTime { get; set; }
    }
}
