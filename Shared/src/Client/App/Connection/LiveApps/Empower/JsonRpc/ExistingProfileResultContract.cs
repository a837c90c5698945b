/*
 * Result payload naming an existing profile; Name serializes as "name".
 */
using System.Runtime.Serialization;

namespace Shared.Client.App.Connection.LiveApps.Empower.JsonRpc
{
	[DataContract]
	public class ExistingProfileResultContract
	{
		[DataMember(Name = "name")]
		public string Name { get; set; }
	}
}
