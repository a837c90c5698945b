/*
 * Wraps the OpenSSL shim calls behind ISslProvider: it makes RSA key pairs, builds the PKCS#12
 * bundle from a signed certificate and a private key, and reads certificate fingerprints.
 */
using Shared.Client.Types.RsaKey;
using Shared.Openssl;

// ReSharper disable IdentifierTypo

namespace Shared.Client.Logic.Provider
{
    internal class OpenSslProvider : ISslProvider
    {
        #region SslProvider functions

        public RsaKeyPair GenerateKeyPair()
        {
            // The shim returns both keys in one comma-separated string; the second part goes to
            // the first RsaKeyPair argument and the first part to the second.
            var rsaKeys = OpenSslWrapper.shim_rsa_keygen(4096).Split(',');
            return new RsaKeyPair(rsaKeys[1], rsaKeys[0]);
        }

        public string CreateCertificate(RsaKeyPair rsaKeyPair, string signedClientCertificate)
        {
            return OpenSslWrapper.shim_pkcs12_create(signedClientCertificate, rsaKeyPair.PrivateKey);
        }

        /// <summary>
        /// The shim receives these members as integers, so their order is part of the call
        /// contract: FingerprintSha256 is sent as 3.
        /// </summary>
        public enum CertificateInfoType
        {
            Subject,
            Signature,
            FingerprintSha1,
            FingerprintSha256,
            FingerprintSha512
        };

        public static string GetCertificateFingerprintSha256(string caCert)
        {
            return OpenSslWrapper.shim_get_certificate_info(caCert, (int)CertificateInfoType.FingerprintSha256);
        }

        #endregion
    }
}
