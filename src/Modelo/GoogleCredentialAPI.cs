/*
 * Holds two plain strings: a client email and a private key.
 */
namespace AldeTec.Modelo
{
    public class GoogleCredentialAPI
    {
        public string ClientEmail { get; set; }
        public string PrivateKey { get; set; }
    }
}
