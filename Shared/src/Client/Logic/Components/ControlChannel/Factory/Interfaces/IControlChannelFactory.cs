using Shared.Client.Logic.Components.ControlChannel.Interfaces;
using Shared.Client.Logic.Components.Gateway.Interfaces;
using System;

namespace Shared.Client.Logic.Components.ControlChannel.Factory.Interfaces
{
    /// <summary>
    /// Builds control channel clients for a gateway against the URL it exposes.
    /// </summary>
    public interface IControlChannelFactory
    {
        Uri ControlChannelUrl { get; }

        /// <summary>
        /// Create the Control Channel using the specific  protocol.
        /// </summary>
        IControlChannelClient CreateControlChannelClient(IGatewayLogic gatewayLogic);

        /// <summary>
        /// Releases factory-held resources; call when tearing down.
        /// </summary>
        void CleanUp();
    }
}
