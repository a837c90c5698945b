/*
 * Certificate trust data: a fingerprint, a name and a trust flag. Every field is written, so a
 * false TrustCertificate is sent explicitly.
 */
using System.Runtime.Serialization;

namespace Shared.Client.App.Connection.LiveApps.Empower.Outgoing.Contracts
{
	[DataContract]
	public class TrustCertificateContract
	{
		[DataMember(Name = "certificateFingerprint")]
		public string CertificateFingerprint;
		[DataMember(Name = "certificateName")]
		public string CertificateName;
		[DataMember(Name = "trustCertificate")]
		public bool TrustCertificate;
	}
}
