using Shared.Client.Types.RsaKey;
using Shared.Debug;

namespace Shared.Client.Logic.Provider
{
    /// <summary>
    /// Creates RSA keys and builds a certificate from a key pair and a signed client certificate.
    /// </summary>
    public interface ISslProvider
    {
        /// <summary>
        /// Generate a RSA 2048 keypair.
        /// </summary>
        RsaKeyPair GenerateKeyPair();

        /// <summary>
        /// Create a certificate with the certificate key and signed client certificate.
        /// </summary>
        /// <param name="rsaKeyPair">The Keypair of the certificate</param>
        /// <param name="signedClientCertificate"></param>
        string CreateCertificate(RsaKeyPair rsaKeyPair, string signedClientCertificate);
    }
}
