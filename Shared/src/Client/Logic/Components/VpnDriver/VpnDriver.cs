using System.Collections.Generic;
using Shared.Client.Logic.Components.Gateway.Types;
using Shared.Client.Logic.Components.Sites.Types;
using Shared.Client.Logic.Components.VpnDriver.Contracts;
using Shared.Client.Logic.Components.VpnDriver.Interfaces;
using Shared.Debug;

namespace Shared.Client.Logic.Components.VpnDriver
{
    /// <summary>
    /// The VPN driver service as the logic sees it. Requests to the driver: synchronize_site_config,
    /// undeploy; notifications: set_log_level, enable_fips_mode, gateway_disconnected,
    /// send_control_channel_message. The driver's calls back are those of VpnDriverRpcService.
    /// </summary>
    public class VpnDriver : IVpnDriver
    {
        private readonly VpnDriverCommunication _communication;

        public VpnDriver(VpnDriverCommunication communication)
        {
            _communication = communication;
            var service = communication.Service;
            service.OnSiteStatus += (statuses, ip4, ip6) => OnSiteStatusChanged?.Invoke(new Sites.Types.Sites(statuses), ip4, ip6);
            service.OnControlChannelMessage += (siteId, message) => OnControlChannelMessageReceived?.Invoke(siteId, message);
            service.OnControlChannelError += siteId => OnControlChannelErrorReceived?.Invoke(siteId);
            service.OnDriverError += (code, message) => OnError?.Invoke(code, message);
            service.OnOutOfSync += () => OutOfSync = true;
            communication.OnStatusChanged += status =>
            {
                // A driver connected anew knows nothing of the sites.
                OutOfSync = true;
                OnConnectionChanged?.Invoke(status == VpnDriverCommunicationStatus.Connected);
            };
        }

        public event OnSiteStatusChangedDelegate OnSiteStatusChanged;
        public event OnErrorDelegate OnError;
        public event OnConnectionChangedDelegate OnConnectionChanged;
        public event OnControlChannelMessageReceivedDelegate OnControlChannelMessageReceived;
        public event OnControlChannelErrorReceivedDelegate OnControlChannelErrorReceived;

        public bool OutOfSync { get; private set; } = true;

        public string DriverName => "VPN driver service";

        public bool Connected => _communication.Connected;

        public void Connect()
        {
            _communication.Connect();
        }

        public void UnDeploy()
        {
            _communication.Request<bool>("undeploy");
        }

        public void SynchronizeSiteConfig(SiteConfig siteConfig)
        {
            OutOfSync = false;
            if (!_communication.Request<bool>("synchronize_site_config", siteConfig))
            {
                Log.Warn("The VPN driver did not take the site configuration.");
                OutOfSync = true;
            }
        }

        public void SetLogLevel(LogLevel logLevel)
        {
            _communication.Notify("set_log_level", logLevel.ToString());
        }

        public void EnableFIPSMode()
        {
            _communication.Notify("enable_fips_mode");
        }

        public void GatewayDisconnected(List<DisconnectedGateway> disconnectedSites)
        {
            _communication.Notify("gateway_disconnected", disconnectedSites);
        }

        public void SendControlChannelMessage(VpnDriverControlChannelMessageContract contract)
        {
            _communication.Notify("send_control_channel_message", contract);
        }

        public void Dispose()
        {
            _communication.Dispose();
        }
    }
}
