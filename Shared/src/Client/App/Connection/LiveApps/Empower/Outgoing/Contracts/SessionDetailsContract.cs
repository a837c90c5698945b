/*
 * Session details for the app: a connection flag, IPv4 and IPv6 strings, and the username.
 * Connected and Username have internal setters, so only this assembly can set them.
 */
using System.Runtime.Serialization;

namespace Shared.Client.App.Connection.LiveApps.Empower.Outgoing.Contracts
{
	[DataContract]
	public class SessionDetailsContract
	{
		[DataMember(Name = "connected")]
		public bool Connected { get; internal set; }

		[DataMember(Name = "ip4")]
		public string Ip4 { get; set; }

		[DataMember(Name = "ip6")]
		public string Ip6 { get; set; }

		[DataMember(Name = "username")]
		public string Username { get; internal set; }
	}
}
