using System.Net.NetworkInformation;

namespace VisionExchangeApp.Services.Network
{
    /// <summary>
    /// Network state from the machine's interfaces, and whether the device's certificate was
    /// accepted by its pinned public key.
    /// </summary>
    public class NetworkService : INetworkService
    {
        private bool _isPublicKey;

        public bool GetIsNetworkAvailable()
        {
            return NetworkInterface.GetIsNetworkAvailable();
        }

        public bool GetIsPublicKey()
        {
            return _isPublicKey;
        }

        public void SetIsPublicKey(bool isUsePublicKey)
        {
            _isPublicKey = isUsePublicKey;
        }
    }
}
