using System.Collections.Generic;
using Shared.Client.Logic.Components.Gateway.Types;
using Shared.Client.Logic.Components.Sites.Types;
using Shared.Client.Logic.Components.VpnDriver.Contracts;
using Shared.Client.Logic.Components.VpnDriver.Interfaces;
using Shared.Debug;
using Shared.Utility.Json;
using Shared.Vpn;

namespace Shared.Proxy
{
    /// <summary>
    /// The proxy client's VPN driver: the proxy device in this process takes the sites, carries
    /// the gateways' control channels and reports the sites' status.
    /// </summary>
    public class ProxyVpnDriver : IVpnDriver
    {
        private readonly ProxyVpnDevice _device;

        public ProxyVpnDriver(ProxyVpnDevice device)
        {
            _device = device;
            _device.OnSiteStatusChanged += (sites, ip4, ip6) => OnSiteStatusChanged?.Invoke(sites, ip4, ip6);
            _device.OnControlChannelMessageReceived += (siteId, message) => OnControlChannelMessageReceived?.Invoke(siteId, message);
            _device.OnControlChannelErrorReceived += siteId => OnControlChannelErrorReceived?.Invoke(siteId);
        }

        public event OnSiteStatusChangedDelegate OnSiteStatusChanged;
        public event OnErrorDelegate OnError;
        public event OnConnectionChangedDelegate OnConnectionChanged;
        public event OnControlChannelMessageReceivedDelegate OnControlChannelMessageReceived;
        public event OnControlChannelErrorReceivedDelegate OnControlChannelErrorReceived;

        /// <summary>
        /// The device is part of this process: it is always there and keeps what it was given.
        /// </summary>
        public bool Connected => true;

        public bool OutOfSync => false;

        public string DriverName => "proxy";

        public void Connect()
        {
            OnConnectionChanged?.Invoke(true);
        }

        public void UnDeploy()
        {
            _device.Logout();
        }

        public void SynchronizeSiteConfig(SiteConfig siteConfig)
        {
            _device.Deploy(Serializer.ToJson(SiteConfigToDeploy.ConvertToSiteConfig(siteConfig)), siteConfig.ClientCertificateP12, siteConfig.CaCert);
        }

        public void SetLogLevel(LogLevel logLevel)
        {
        }

        public void EnableFIPSMode()
        {
            Log.Info("FIPS mode is not available in the proxy client.");
        }

        public void GatewayDisconnected(List<DisconnectedGateway> disconnectedSites)
        {
            disconnectedSites.ForEach(gateway => Log.Info($"Gateway '{gateway.GatewayId}' of site '{gateway.SiteId}' reported disconnected."));
        }

        public void SendControlChannelMessage(VpnDriverControlChannelMessageContract contract)
        {
            _device.SendToServer(contract);
        }

        public void Dispose()
        {
            _device.Logout();
        }
    }
}
