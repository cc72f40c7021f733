namespace VisionExchangeApp.Models.Infrastructures.Codec
{
    public enum MediaServiceSessionState
    {
        /// <summary>
        /// 通信中
        /// </summary>
        ACTIVE,
        /// <summary>
        /// 通信停止中 
        /// </summary>
        INACTIVE,
    }
}
