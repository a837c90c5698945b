/*
 * Callback that delivers a control channel message object for a site by its string id.
 */
namespace Shared.Proxy
{
	public delegate void OnProxyControlChannelMessageReceivedDelegate(string siteId, object message);
}
