/*
 * Describes an entitlement: its name, the site it belongs to, a list of allowed actions and a list
 * of condition strings. All properties are always serialized.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Shared.Client.App.Connection.LiveApps.Empower.Outgoing.Contracts
{
	[DataContract]
	public class EntitlementDataContract
	{
		[DataMember(Name = "name")]
		public string Name { get; set; }

		[DataMember(Name = "site")]
		public string Site { get; set; }

		[DataMember(Name = "actions")]
		public List<EntitlementActionDataContract> Actions { get; set; }

		[DataMember(Name = "conditions")]
		public List<string> Conditions { get; set; }
	}

	/// <summary>
	/// One action within an entitlement, with a subtype and lists of hosts, ports and types; ports
	/// are held as strings, not numbers.
	/// </summary>
	[DataContract]
	public class EntitlementActionDataContract
	{
		[DataMember(Name = "action")]
		public string Action { get; set; }

		[DataMember(Name = "subtype")]
		public string Subtype { get; set; }

		[DataMember(Name = "hosts")]
		public List<string> Hosts { get; set; }

		[DataMember(Name = "ports")]
		public List<string> Ports { get; set; }

		[DataMember(Name = "types")]
		public List<string> Types { get; set; }
	}
}
