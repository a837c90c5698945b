/*
 * Site status source: current site config, a write-only Sites setter, a FIPS flag, and events for
 * config updates, vpnd connect and disconnect, and FIPS changes. Disconnected gateways are added
 * with AddDisconnectedSites and retrieved as a list by PopDisconnectedSites, the same list type
 * IVpnDriver.GatewayDisconnected takes; WaitForPrerequisites returns a bool.
 */
using System;
using System.Collections.Generic;
using Shared.Client.Logic.Components.Gateway.Types;
using Shared.Client.Logic.Components.Sites.Types;

namespace Shared.Client.Logic.Provider.Interfaces
{
    public interface ISiteStatusProvider : IDisposable
    {
        event SiteConfigUpdated OnSiteConfigUpdated;
        event VpndDisconnectedDelegate OnVpndDisconnected;
        event VpndConnectedDelegate OnVpndConnected;
        event FipsEnabledUpdated OnFipsEnabledUpdated;

        SiteConfig SiteConfig { get; }

        Sites Sites { set; }

        bool FipsEnabled { get; }

        void AddDisconnectedSites(DisconnectedGateway disconnectedGateway);
        
        System.Collections.Generic.List<DisconnectedGateway> PopDisconnectedSites();

        bool WaitForPrerequisites();
    }
}
