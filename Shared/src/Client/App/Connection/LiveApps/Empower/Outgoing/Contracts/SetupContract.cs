/*
 * Setup state sent out: user approval and created flags, a display name and the selected profile.
 * DisplayName is dropped when null; the other members are always written, including false flags.
 */
using System.Runtime.Serialization;

namespace Shared.Client.App.Connection.LiveApps.Empower.Outgoing.Contracts
{
	[DataContract]
	public class SetupContract
	{
		[DataMember(Name = "userApproval", EmitDefaultValue = true)]
		public bool UserApproval;
		[DataMember(Name = "isCreated")]
		public bool IsCreated;
		[DataMember(Name = "displayName", EmitDefaultValue = false)]
		public string DisplayName;
		[DataMember(Name = "selectedProfile")]
		public ProfileOutgoingContract SelectedProfile;
	}
}
