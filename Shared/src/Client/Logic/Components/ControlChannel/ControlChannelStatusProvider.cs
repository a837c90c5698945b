using System;
using Shared.Client.Logic.Components.ControlChannel.Interfaces;
using Shared.Client.Logic.Components.Gateway.Interfaces;
using Shared.Client.Logic.Components.Gateway.Types;
using Shared.Client.Logic.Provider.Interfaces;
using Shared.Debug;

namespace Shared.Client.Logic.Components.ControlChannel
{
    /// <summary>
    /// Reacts to site and control-channel connection events for one site and gateway by adjusting
    /// the gateway's timeout handling. Site events for other site ids are ignored. Losing the site
    /// forces a gateway reconnect, and recovering it makes the gateway timeout inactive.
    /// Control-channel close reasons decide whether to add a timeout buffer, stop timeouts
    /// entirely, or record the gateway as disconnected. Dispose must be called to unhook all three
    /// handlers.
    /// </summary>
    public class ControlChannelStatusProvider : IDisposable
    {
        private readonly IGatewayLogic _gatewayLogic;
        private readonly IControlChannelEvents _controlChannelEvents;
        private readonly string _siteId;
        private readonly string _gatewayId;
        private readonly ISiteStatusProvider _siteStatusProvider;
        /// <summary>
        /// Passed to AddTimeoutBuffer for server-error and unknown disconnects.
        /// </summary>
        private const int TimeoutOnError = 30;

        public ControlChannelStatusProvider(string siteId, string gatewayId, IGatewayLogic gatewayLogic, IControlChannelEvents controlChannelEvents, ISiteStatusProvider siteStatusProvider)
        {
            _siteId = siteId;
            _gatewayId = gatewayId;
            _gatewayLogic = gatewayLogic;
            _controlChannelEvents = controlChannelEvents;
            _siteStatusProvider = siteStatusProvider;

            _siteStatusProvider.OnVpndDisconnected += HandleSiteDisconnected;
            _siteStatusProvider.OnVpndConnected += HandleSiteConnected;

            controlChannelEvents.OnControlChannelClosed += HandleControlChannelDisconnected;
        }

        public void Dispose()
        {
            _siteStatusProvider.OnVpndDisconnected -= HandleSiteDisconnected;
            _siteStatusProvider.OnVpndConnected -= HandleSiteConnected;

            _controlChannelEvents.OnControlChannelClosed -= HandleControlChannelDisconnected;
        }

        private void HandleSiteDisconnected(string siteId)
        {
            // Both site handlers compare ids by string equality, so only this provider's own site
            // triggers any action.
            if (_siteId != siteId)
            {
                return;
            }

            Log.Info($"Site connection lost on '{siteId}'.");
            _gatewayLogic.ForceReconnect();
        }

        private void HandleSiteConnected(string siteId)
        {
            if (_siteId != siteId)
            {
                return;
            }

            Log.Info($"Site connection recovered on '{siteId}'.");
            _gatewayLogic.ChangeTimeoutBehavior(Base.Types.Timeout.Behavior.Inactive);
        }

        /// <summary>
        /// InternalServerError: adds the buffer and records the gateway as disconnected. Unknown:
        /// adds only the buffer. ApiIncompatible: sets ForceNeverTimeout and records the gateway as
        /// disconnected. Any other reason changes nothing.
        /// </summary>
        private void HandleControlChannelDisconnected(DisconnectReason reason)
        {
            if (reason == DisconnectReason.InternalServerError || reason == DisconnectReason.Unknown)
            {
                _gatewayLogic.AddTimeoutBuffer(TimeoutOnError);
            }

            if (reason == DisconnectReason.ApiIncompatible)
            {
                _gatewayLogic.ChangeTimeoutBehavior(Base.Types.Timeout.Behavior.ForceNeverTimeout);
            }

            if (reason == DisconnectReason.ApiIncompatible ||
                reason == DisconnectReason.InternalServerError)
            {
                _siteStatusProvider.AddDisconnectedSites(new DisconnectedGateway(_siteId, _gatewayId));
            }
        }
    }
}
