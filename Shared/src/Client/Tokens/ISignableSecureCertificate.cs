/*
 * Signs data with a SecureCertificate and fetches that certificate's DER encoding. The out flag
 * reports whether signing needed a PIN.
 */
namespace Shared.Client.Tokens
{
	public interface ISignableSecureCertificate
	{
		byte[] SignSecureCertificateData(SecureCertificate certificate, byte[] data, out bool requiresPin);
		byte[] FetchSecureCertificateDer(SecureCertificate certificate);
	}
}
