/*
 * Login payload combining the setup, login view and MFA sections. Each section is emitted even
 * when null, since EmitDefaultValue true is the serializer's default.
 */
using System.Runtime.Serialization;

namespace Shared.Client.App.Connection.LiveApps.Empower.Outgoing.Contracts
{
	[DataContract]
	public class LoginDataContract
	{
		[DataMember(Name = "setup", EmitDefaultValue = true)]
		public SetupContract Setup;
		[DataMember(Name = "login", EmitDefaultValue = true)]
		public LoginViewContract LoginView;
		[DataMember(Name = "mfa", EmitDefaultValue = true)]
		public MfaContract Mfa;
	}
}
