/*
 * Contracts for the login view sent out, including the certificate login choices. Every member of
 * LoginViewContract and CertificateLoginContract sets EmitDefaultValue to false, so null strings,
 * null objects and false flags are dropped from the output. CertificateContract always writes its
 * four strings.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Shared.Client.App.Connection.LiveApps.Empower.Outgoing.Contracts
{
	[DataContract]
	public class LoginViewContract
	{
		[DataMember(Name = "username", EmitDefaultValue = false)]
		public string Username;
		/// <summary>
		/// A false RememberMe is left out rather than sent as false, so a reader must treat a
		/// missing flag as false.
		/// </summary>
		[DataMember(Name = "rememberMe", EmitDefaultValue = false)]
		public bool RememberMe;
		[DataMember(Name = "type", EmitDefaultValue = false)]
		public string Type;
		[DataMember(Name = "certificateLogin", EmitDefaultValue = false)]
		public CertificateLoginContract CertificateLogin;
		[DataMember(Name = "externalProcessing", EmitDefaultValue = false)]
		public bool ExternalProcessing;
		[DataMember(Name = "externalErrorMessage", EmitDefaultValue = false)]
		public string ExternalErrorMessage;
		[DataMember(Name = "logoutMessage", EmitDefaultValue = false)]
		public string LogoutMessage;
		[DataMember(Name = "useStoredCredentials", EmitDefaultValue = false)]
		public bool UseStoredCredentials;
	}

	[DataContract]
	public class CertificateLoginContract
	{
		/// <summary>
		/// A null list is omitted, but an empty list is still written because it is not the default
		/// value.
		/// </summary>
		[DataMember(Name = "certificates", EmitDefaultValue = false)]
		public List<CertificateContract> Certificates;
		[DataMember(Name = "selectedCertificateThumbprint", EmitDefaultValue = false)]
		public string SelectedCertificateThumbprint;
	}

	[DataContract]
	public class CertificateContract
	{
		[DataMember(Name = "thumbprint")]
		public string Thumbprint;
		[DataMember(Name = "name")]
		public string Name;
		[DataMember(Name = "issuer")]
		public string Issuer;
		[DataMember(Name = "subjectAlternativeName")]
		public string SubjectAlternativeName;
	}
}
