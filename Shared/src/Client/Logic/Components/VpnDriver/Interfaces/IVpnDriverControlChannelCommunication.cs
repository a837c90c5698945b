/*
 * Control channel messaging over the VPN driver: a Connected flag with a change event, events for
 * messages and errors keyed by site ID, and a send method taking a message contract.
 */
using Shared.Client.Logic.Components.VpnDriver.Contracts;

namespace Shared.Client.Logic.Components.VpnDriver.Interfaces
{
    public delegate void OnConnectionChangedDelegate(bool connected);
    /// <summary>
    /// The message arrives typed as object, so handlers cast it themselves.
    /// </summary>
    public delegate void OnControlChannelMessageReceivedDelegate(string siteId, object message);
    public delegate void OnControlChannelErrorReceivedDelegate(string siteId);

    public interface IVpnDriverControlChannelCommunication
    {
        bool Connected { get; }

        event OnConnectionChangedDelegate OnConnectionChanged;
        event OnControlChannelMessageReceivedDelegate OnControlChannelMessageReceived;
        event OnControlChannelErrorReceivedDelegate OnControlChannelErrorReceived;

        void SendControlChannelMessage(VpnDriverControlChannelMessageContract contract);
    }
}
