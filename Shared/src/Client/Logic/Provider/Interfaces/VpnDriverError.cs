/*
 * Error kinds a VPN driver can report. None is the first member and so has value zero, which means
 * a default-initialized field reads as no error.
 */
namespace Shared.Client.Logic.Provider.Interfaces
{
	public enum VpnDriverError {
		None,
		IllegalParameter,
		NoSuchVpnName,
		InvalidRequest,
		NoSuchMethod,
		CertificateExpired,
		CertificateRevoked,
		BadCertificate,
		BadServerCertificate,
		IpAddressChanged,
		SuspendedResumed,
		IntegrityCheckFailed,
		Unknown
	}
} 
