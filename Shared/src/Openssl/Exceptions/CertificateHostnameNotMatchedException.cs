/*
 * Certificate failure raised when the server certificate does not match the host name.
 */
namespace Shared.Openssl.Exceptions {
    public class CertificateHostnameNotMatchedException : CertificateInvalidException
    {
        public CertificateHostnameNotMatchedException() : base("Hostname doesn't match the server's certificate.")
        {
        }
    }
}
