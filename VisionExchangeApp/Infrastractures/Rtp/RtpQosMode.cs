namespace VisionExchangeApp.Infrastractures.Rtp
{
    /// <summary>
    /// RTPの品質制御方式 (FEC / ARQ)
    /// </summary>
    public enum RtpQosMode
    {
        None = 0,
        Fec,
        Arq,
        FecArq
    }
}
