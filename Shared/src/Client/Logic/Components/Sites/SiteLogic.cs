/*
 * Tracks one site and the gateway logic that serves it. A caller sets SiteStatus and then calls
 * Process with the current time. While the site is up or connected, Process creates a gateway
 * logic through the factory when none exists or the reported gateway name differs, disposing the
 * old one first, and then lets the gateway process. Status reports Idle only when the site is up
 * and its gateway is idle, and each read copies that result into ClientAppSource.IsOnline.
 */
using Shared.Client.Logic.Components.ClientApps;
using Shared.Client.Logic.Components.Gateway.Interfaces;
using Shared.Client.Logic.Components.Sites.Types;
using Shared.Debug;
using Shared.Base.Types;

namespace Shared.Client.Logic.Components.Sites
{
    public class SiteLogic
    {
        public readonly ClientAppSource ClientAppSource;
        public string SiteId { get; }
        public SiteStatus SiteStatus { get; set; }
        private readonly IGatewayLogicFactory _gatewayLogicFactory;
        private IGatewayLogic _gatewayLogic;

        public LogicStatus Status
        {
            get
            {
                // A null gateway turns the comparison into null != Idle, so a site with no gateway
                // yet counts as Working and offline.
                if (SiteStatus.SiteState != SiteState.Up || _gatewayLogic?.Status != LogicStatus.Idle)
                {
                    ClientAppSource.IsOnline = false;
                    return LogicStatus.Working;
                }
                else
                {
                    ClientAppSource.IsOnline = true;
                    return LogicStatus.Idle;
                }
            }
        }

        public string ConnectedGateWay => _gatewayLogic?.GatewayName;

        public SiteLogic(string siteId, IGatewayLogicFactory gatewayLogicFactory) {
            SiteId = siteId;
            _gatewayLogicFactory = gatewayLogicFactory;
            ClientAppSource = new ClientAppSource(siteId);
        }

        public void Dispose()
        {
           CleanUp();
        }

        public void CleanUp()
        {
            // Clearing ClientAppSource before disposing, then nulling the field, makes a second
            // call do nothing.
            if (_gatewayLogic != null) {
                Log.Debug($"Disposing gatewayLogic with id '{_gatewayLogic.GatewayName}'");
                ClientAppSource.Clear();
                _gatewayLogic.Dispose();
                _gatewayLogic = null;
            }
        }

        public void Process(Time currentTime)
        {
            if(SiteStatus.SiteState == SiteState.Up || SiteStatus.SiteState == SiteState.Connected)
            {
                if(_gatewayLogic == null || SiteStatus.GatewayName != _gatewayLogic.GatewayName)
                {
                    Log.Debug($"Connecting to gateway with id '{SiteStatus.GatewayName}'");
                    ConnectGateway(SiteStatus.GatewayName);
                }
            }

            _gatewayLogic?.Process(currentTime);
        }

        private void ConnectGateway(string gatewayId) {
            _gatewayLogic?.Dispose();
            // The same ClientAppSource is handed to every new gateway, so it outlives gateway
            // switches.
            _gatewayLogic = _gatewayLogicFactory.CreateGatewayLogic(SiteId, gatewayId, ClientAppSource);
        }
    }
}
