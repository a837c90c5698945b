/*
 * One site entry: full and short names, a connected flag and an entitlement count. All fields are
 * written, including zero and false.
 */
using System.Runtime.Serialization;

namespace Shared.Client.App.Connection.LiveApps.Empower.Outgoing.Contracts
{
	[DataContract]
	public class SitesDataContract
	{
		[DataMember(Name = "name")]
		public string Name;
		[DataMember(Name = "shortName")]
		public string ShortName;
		[DataMember(Name = "connected")]
		public bool Connected;
		[DataMember(Name = "entitlementCount")]
		public int EntitlementCount;
	}
}
