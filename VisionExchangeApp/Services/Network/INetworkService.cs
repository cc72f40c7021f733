/*
 * Reports network availability and gets or sets a public-key usage flag.
 */
namespace VisionExchangeApp.Services.Network
{
    public interface INetworkService
    {
        bool GetIsNetworkAvailable();
        bool GetIsPublicKey();
        void SetIsPublicKey(bool isUsePublicKey);
    }
}
