/*
 * Data for one user action shown by the app: id, message, source, error, type and status flags.
 * The eight fields before ProviderName are always written. The rest, covering the provider, OTP
 * secret, barcode and URL, update state and link, expiration days and the RedHatSeven flag, set
 * EmitDefaultValue to false and are left out when null or false.
 */
using System.Runtime.Serialization;

namespace Shared.Client.App.Connection.LiveApps.Empower.Outgoing.Contracts
{
	[DataContract]
	public class UserActionDataContract
	{
		[DataMember(Name = "id")]
		public string Id;
		[DataMember(Name = "message")]
		public string Message;
		[DataMember(Name = "source")]
		public string Source;
		[DataMember(Name = "error")]
		public string ErrorMessage;
		[DataMember(Name = "type")]
		public string Type;
		[DataMember(Name = "processing")]
		public bool Processing;
		[DataMember(Name = "success")]
		public bool Success;
		[DataMember(Name = "show")]
		public bool Show;
		[DataMember(Name = "providerName", EmitDefaultValue = false)]
		public string ProviderName;
		[DataMember(Name = "secret", EmitDefaultValue = false)]
		public string Secret;
		[DataMember(Name = "barcode", EmitDefaultValue = false)]
		public string Barcode;
		[DataMember(Name = "otpUrl", EmitDefaultValue = false)]
		public string OtpUrl;
		[DataMember(Name = "updateState", EmitDefaultValue = false)]
		public string UpdateState;
		[DataMember(Name = "updateLink", EmitDefaultValue = false)]
		public string UpdateLink;
		/// <summary>
		/// ExpirationDays is a string, so the count reaches the app as text.
		/// </summary>
		[DataMember(Name = "expirationDays", EmitDefaultValue = false)]
		public string ExpirationDays;
		[DataMember(Name = "redHatSeven", EmitDefaultValue = false)]
		public bool RedHatSeven;
	}
}
