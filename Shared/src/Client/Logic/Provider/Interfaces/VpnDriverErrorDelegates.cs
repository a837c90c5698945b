/*
 * Two callback types that report a connect or a disconnect for one site, identified by its string
 * site id.
 */
namespace Shared.Client.Logic.Provider.Interfaces
{
	public delegate void VpndConnectedDelegate(string siteId);
	public delegate void VpndDisconnectedDelegate(string siteId);
}
