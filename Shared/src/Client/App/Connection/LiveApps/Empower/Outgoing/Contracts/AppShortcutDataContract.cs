/*
 * Data contract for one app shortcut. All four fields are always emitted, so a ColorCode of 0 and
 * an IsAvailable of false still appear.
 */
using System.Runtime.Serialization;

namespace Shared.Client.App.Connection.LiveApps.Empower.Outgoing.Contracts
{
	[DataContract]
	public class AppShortcutDataContract
	{
		[DataMember(Name = "id")]
		public string Id;
		[DataMember(Name = "name")]
		public string Name;
		[DataMember(Name = "colorCode")]
		public int ColorCode;
		[DataMember(Name = "isAvailable")]
		public bool IsAvailable;
	}
}
