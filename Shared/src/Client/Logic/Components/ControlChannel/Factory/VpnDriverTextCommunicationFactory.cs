/*
 * Creates control-channel text communications over the VPN driver channel. Each call checks that
 * the driver connection is up, throwing IOException if not, and then returns a new
 * VpnDriverControlChannel bound to the given id over the shared driver communication.
 */
using System.IO;
using Shared.Base.Stream.Interfaces;
using Shared.Client.Logic.Components.VpnDriver;
using Shared.Client.Logic.Components.VpnDriver.Interfaces;

namespace Shared.Client.Logic.Components.ControlChannel.Factory
{
    public class VpnDriverTextCommunicationFactory : ITextMessageCommunicationFactory
    {
        private readonly IVpnDriverControlChannelCommunication _vpnDriverControlChannelTransmitter;

        public VpnDriverTextCommunicationFactory(IVpnDriverControlChannelCommunication vpnDriverControlChannel)
        {
            _vpnDriverControlChannelTransmitter = vpnDriverControlChannel;
        }

        public ITextMessageCommunication CreateTextMessageCommunication(string id)
        {
            if (!_vpnDriverControlChannelTransmitter.Connected)
            {
                // Callers get this exception instead of a channel on a connection that is down.
                throw new IOException("VPN driver is not reachable.");
            }

            return new VpnDriverControlChannel(_vpnDriverControlChannelTransmitter, id);
        }
    }
}
