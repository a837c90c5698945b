using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Shared.Client.Logic.Components.Sites.Types;
using Shared.Client.Logic.Provider.Interfaces;
using Shared.Communication.JsonRpc.Interfaces;
using Shared.Debug;

namespace Shared.Client.Logic.Components.VpnDriver
{
    public delegate void SiteStatusReceivedDelegate(Dictionary<string, SiteStatus> statuses, string ip4, string ip6);

    /// <summary>
    /// What the VPN driver calls on the client (pipe evsatixdriver, JSON-RPC): site status,
    /// gateway control channel traffic, errors, pause and resume, and a lost configuration.
    /// </summary>
    public class VpnDriverRpcService : IJsonRpcService
    {
        public event SiteStatusReceivedDelegate OnSiteStatus;
        public event Interfaces.OnControlChannelMessageReceivedDelegate OnControlChannelMessage;
        public event Interfaces.OnControlChannelErrorReceivedDelegate OnControlChannelError;
        public event Interfaces.OnErrorDelegate OnDriverError;
        public event System.Action<bool> OnPause;
        public event System.Action OnOutOfSync;

        public void on_site_status(Dictionary<string, SiteStatus> sites, string ip4, string ip6)
        {
            OnSiteStatus?.Invoke(sites ?? new Dictionary<string, SiteStatus>(), ip4, ip6);
        }

        public void on_control_channel_message(string site_id, JToken message)
        {
            OnControlChannelMessage?.Invoke(site_id, message);
        }

        public void on_control_channel_error(string site_id)
        {
            OnControlChannelError?.Invoke(site_id);
        }

        public void on_driver_error(VpnDriverError code, string message)
        {
            OnDriverError?.Invoke(code, message);
        }

        public void on_pause(bool pause)
        {
            OnPause?.Invoke(pause);
        }

        public void on_out_of_sync()
        {
            OnOutOfSync?.Invoke();
        }

        public void on_error(long code, string message)
        {
            Log.Warn($"The VPN driver answered with error {code}: {message}");
        }
    }
}
