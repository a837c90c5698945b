using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System;

namespace Shared.Cryptography
{
    /// <summary>
    /// Extent X509 certificate functionality.
    /// </summary>
    public static class CertificateExtensions
    {
        /// <summary>
        /// Contructs X509 certificate by path.
        /// </summary>
        /// <param name="path">path to the certificate.</param>
        /// <returns>certificate instance</returns>
        public static X509Certificate2 GetAppCertificate(string path)
        {
            try
            {
                // Reads the Authenticode signer certificate embedded in a signed file. An unsigned
                // file throws CryptographicException.
                return new X509Certificate2(X509Certificate.CreateFromSignedFile(path));
            }
            catch (CryptographicException ex)
            {
                // Only parse errors are logged and return null. Other exceptions, such as a
                // missing file, propagate to the caller.
                Debug.Log.Error("Could not parse the certificate of installer." + ex.Message);
            }

            return null;
        }

        /// <summary>
        /// Converts SHA-256 certificate bytes to string.
        /// </summary>
        /// <param name="cert">certificate instance.</param>
        /// <returns>string thumbrprint of certificate.</returns>
        public static String GetSha2Thumbprint(this X509Certificate2 cert)
        {
            byte[] hashByteArray;
            using (var sha256 = new SHA256Managed())
            {
                // This is a SHA-256 over the DER-encoded certificate, unlike the SHA-1 Thumbprint
                // property.
                hashByteArray = sha256.ComputeHash(cert.RawData);
            }

            // The hex is uppercase with dashes, for example "AB-01-…", 95 characters long. Compare
            // it in this format.
            return BitConverter.ToString(hashByteArray);
        }
    }
}
