/*
 * Data contract for the app settings sent out. Every member is always emitted, so unset strings
 * and a missing profile list are written as null.
 */
using System.Runtime.Serialization;

namespace Shared.Client.App.Connection.LiveApps.Empower.Outgoing.Contracts
{
	[DataContract]
	public class AppSettingsDataContract
	{
		[DataMember(Name = "autoStart")]
		public bool AutoStart;
		[DataMember(Name = "autoSaml")]
		public bool AutoSaml;
		[DataMember(Name = "clientType")]
		public string ClientType;
		[DataMember(Name = "ringfenceEnabled")]
		public bool RingfenceEnabled;
		[DataMember(Name = "profiles")]
		public System.Collections.Generic.List<string> Profiles;
		[DataMember(Name = "selectedProfile")]
		public string SelectedProfile;
	}
}
