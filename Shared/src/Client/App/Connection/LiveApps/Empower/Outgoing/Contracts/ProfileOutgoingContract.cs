/*
 * Profile summary sent out with setup: identity provider, id, name and server. IdentityProvider is
 * a field and the rest are properties; all four are always written.
 */
using System.Runtime.Serialization;

namespace Shared.Client.App.Connection.LiveApps.Empower.Outgoing.Contracts
{
	[DataContract]
	public class ProfileOutgoingContract
	{
		[DataMember(Name = "identityProvider")]
		public string IdentityProvider;

		[DataMember(Name = "id")]
		public string Id { get; set; }

		[DataMember(Name = "name")]
		public string Name { get; set; }

		[DataMember(Name = "server")]
		public string Server { get; set; }
	}
}
