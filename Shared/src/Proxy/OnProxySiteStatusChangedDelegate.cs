/*
 * Callback that reports a change in site status along with IPv4 and IPv6 addresses as strings.
 */
using Shared.Client.Logic.Components.Sites.Types;

namespace Shared.Proxy
{
	public delegate void OnProxySiteStatusChangedDelegate(Sites sites, string ip4, string ip6);
}
