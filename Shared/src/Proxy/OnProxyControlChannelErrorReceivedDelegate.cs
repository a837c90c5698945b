/*
 * Callback that reports a control channel error for a site by its string id.
 */
namespace Shared.Proxy
{
	public delegate void OnProxyControlChannelErrorReceivedDelegate(string siteId);
}
