namespace VisionExchangeApp.Models.Services.Mirroring
{
    /// <summary>
    /// What a mirroring session needs from the signed-in device session.
    /// </summary>
    public class MirroringServiceSetting
    {
        public string DeviceType { get; set; }
        public string DeviceName { get; set; }
        public string IPAddress { get; set; }
        public uint Port { get; set; }
        public string AccessToken { get; set; }
        public bool ForceSwCodec { get; set; }
    }
}
