/*
 * Lists identity providers by name, along with the default and the selected one. Every member is
 * written, so an unset selection serializes as null.
 */
using System.Runtime.Serialization;

namespace Shared.Client.App.Connection.LiveApps.Empower.Outgoing.Contracts
{
	[DataContract]
	public class IdentityProviderContract
	{
		[DataMember(Name = "providers")]
		public string[] Providers;

		[DataMember(Name = "defaultProvider")]
		public string DefaultProvider;

		[DataMember(Name = "selectedProvider")]
		public string SelectedProvider;
	}
}
