/*
 * Multi-factor setup data for the login payload: an OTP message, barcode, secret and auth URL,
 * each omitted when null. OtpAuthUrl serializes as "otpUrl".
 */
using System.Runtime.Serialization;

namespace Shared.Client.App.Connection.LiveApps.Empower.Outgoing.Contracts
{
	[DataContract]
	public class MfaContract
	{
		[DataMember(Name = "otpMessage", EmitDefaultValue = false)]
		public string OtpMessage;
		[DataMember(Name = "otpBarcode", EmitDefaultValue = false)]
		public string OtpBarcode;
		[DataMember(Name = "otpSecret", EmitDefaultValue = false)]
		public string OtpSecret;
		[DataMember(Name = "otpUrl", EmitDefaultValue = false)]
		public string OtpAuthUrl;
	}
}
