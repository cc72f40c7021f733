namespace VisionExchangeApp.Infrastractures.Rtp
{
    /// <summary>
    /// メディア状態 (相手に届いているか)
    /// </summary>
    public enum RtpMediaStatus
    {
        Connected = 0,
        Disconnected
    }
}
