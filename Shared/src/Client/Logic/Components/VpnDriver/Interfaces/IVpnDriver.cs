/*
 * VPN driver contract: connecting, undeploying, syncing site config, setting log level, enabling
 * FIPS mode and reporting disconnected gateways, with events for errors and for site status
 * changes that carry the sites plus two address strings, ip4 and ip6. It inherits the control
 * channel messaging members from IVpnDriverControlChannelCommunication and is disposable.
 */
using Shared.Client.Logic.Components.Sites.Types;
using Shared.Client.Vpn;
using Shared.Debug;
using System;

namespace Shared.Client.Logic.Components.VpnDriver.Interfaces
{

    public delegate void OnSiteStatusChangedDelegate(Sites.Types.Sites sites, string ip4, string ip6);
    public delegate void OnErrorDelegate(Provider.Interfaces.VpnDriverError code, string message);
    public delegate void OnCommunicationStatusChangedDelegate(VpnDriverCommunicationStatus status);


    public interface IVpnDriver : IDisposable, IVpnDriverControlChannelCommunication
    {
        event OnSiteStatusChangedDelegate OnSiteStatusChanged;
        event OnErrorDelegate OnError;

        bool OutOfSync { get; }
        string DriverName { get; }

        void Connect();

        void UnDeploy();

        void SynchronizeSiteConfig(SiteConfig siteConfig);

        void SetLogLevel(LogLevel logLevel);

        void EnableFIPSMode();

        void GatewayDisconnected(System.Collections.Generic.List<Gateway.Types.DisconnectedGateway> disconnectedSites);
    }
}
