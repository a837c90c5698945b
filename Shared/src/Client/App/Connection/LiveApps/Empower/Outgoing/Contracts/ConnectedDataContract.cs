/*
 * Payload for the connected state, bundling lists of sites, user actions, app shortcuts and
 * entitlements with setup data. No member sets EmitDefaultValue to false, so null lists and a null
 * setup are still written as null.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Shared.Client.App.Connection.LiveApps.Empower.Outgoing.Contracts
{
	[DataContract]
	public class ConnectedDataContract
	{
		[DataMember(Name = "sites")]
		public List<SitesDataContract> Sites;
		[DataMember(Name = "userActions")]
		public List<UserActionDataContract> UserActions;
		[DataMember(Name = "appShortcuts")]
		public List<AppShortcutDataContract> AppShortcuts;
		[DataMember(Name = "entitlements")]
		public List<EntitlementDataContract> Entitlements;
		[DataMember(Name = "setup", EmitDefaultValue = true)]
		public SetupContract Setup;
	}
}
