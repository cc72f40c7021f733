/*
 * An HttpClientHandler that accepts a server certificate whose public key exactly matches a
 * built-in key, and records that match on the network service. Any other certificate is accepted
 * only when standard TLS validation reported no errors.
 */
using System.Net.Http;
using System.Security.Cryptography.X509Certificates;
using VisionExchangeApp.Services.Network;

namespace VisionExchangeApp.Services.VisionExchangeAPI
{
    public class SslValidationHttpClientHandler : HttpClientHandler
    {
        private INetworkService _networkService;
        private readonly string _vePublicKey = "3082010A0282010100DCE5CFE647778DDB2B77BEE0BFDE86626225443FBED896014B4672C28F8457B05A160CC09E5A8B36311C0189A63E8EDA25491AF83B4377A341B4727F9362B2E422645BF13B992ABF3E52A33A294594E698EE8A67B02EEAE49E97F8F6BB480F2EDBD39A8471FF5592C8B4C3531EDC4BE23AA2D6199F35E81C503D42B46289E1AD08A91495C73EBFEC9C3D6AB6AA120F9FF3789261C26A6BF930E1A9376CE7728DE3E58A33E1CE82660FEACCA91D2DD1A23B2D7B6F7EE6E1DB16A9AB68EA58C6B49DB02523C16DC121A3E5C06969EA524E920D693E301AFE2FBF4FE06581147E4BC2FC3D120EC850C40AD68FE39B8C87ADA8EF5AB50430DF04BCB2F36698D3C6030203010001";

        public SslValidationHttpClientHandler(INetworkService networkService)
        {
            _networkService = networkService;
            ServerCertificateCustomValidationCallback += ValidationCallback;
        }

        private bool ValidationCallback(HttpRequestMessage message, X509Certificate2 cert, X509Chain chain, System.Net.Security.SslPolicyErrors errors)
        {
            // The comparison below is ordinal, so this hex text must match the stored string
            // exactly, including letter case.
            var publicKey = cert.GetPublicKeyString();

            // A key match is accepted even when chain or name errors were reported.
            if (publicKey == _vePublicKey)
            {
                // This handler only ever sets the flag to true and never resets it.
                _networkService.SetIsPublicKey(true);
                return true;
            }

            return errors == System.Net.Security.SslPolicyErrors.None;
        }
    }
}
