/*
 * Wraps a SetupContract under the "setup" key; a null setup is still written.
 */
using System.Runtime.Serialization;

namespace Shared.Client.App.Connection.LiveApps.Empower.Outgoing.Contracts
{
	[DataContract]
	public class SetupDataContract
	{
		[DataMember(Name = "setup", EmitDefaultValue = true)]
		public SetupContract Setup;
	}
}
