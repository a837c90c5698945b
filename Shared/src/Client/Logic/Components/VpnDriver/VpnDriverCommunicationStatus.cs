/*
 * Two states of the link to the VPN driver.
 */
namespace Shared.Client.Logic.Components.VpnDriver
{
    public enum VpnDriverCommunicationStatus
    {
        Disconnected,
        Connected
    }
}
