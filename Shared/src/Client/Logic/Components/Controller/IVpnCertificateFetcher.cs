/*
 * Takes a claims token and an RSA public key and returns the signed VPN certificate as a string.
 */
using Shared.Client.Tokens;
using Shared.Debug;

namespace Shared.Client.Logic.Components.Controller
{
    public interface IVpnCertificateFetcher
    {
        /// <summary>
        /// Signs the certificate
        /// </summary>
        string SignVpnCertificate(ClaimsToken token, string rsaPublicKey);
    }
}
