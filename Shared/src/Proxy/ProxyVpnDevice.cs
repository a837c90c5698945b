/*
 * Hosts a native proxy in this process and ties it to VPN gateway sites, acting as an IVpnDevice
 * that carries no packets itself. The constructor creates the native proxy, registers static
 * callbacks, saves the current OS proxy settings and starts the native loop on a background
 * thread. Deploy stores the deployment and credentials and calls Redeploy. Redeploy starts a
 * connect thread per site through ReconnectSite, waits for the first site to register, then
 * configures DNS. Each ConnectSite registers its site as a native gateway with its routes and adds
 * it to a table keyed by name. Native callbacks hand control packets to sites and reconnect a site
 * whose tunnel closes. Logout restores the saved OS proxy settings and tears everything down, with
 * the redeploy flag, site table and status map shared across threads under locks.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Threading;
using System.Runtime.InteropServices;
using Newtonsoft.Json;
using System.Text.RegularExpressions;

using Shared.Vpn;
using Shared.Utility.Json;
using Shared.Debug;
using Shared.Client.Logic.Components.Sites.Types;
using Shared.Openssl;
using Shared.Client.Logic.Components.VpnDriver.Contracts;

namespace Shared.Proxy
{
    /// <summary>
    /// Implements IVpnDevice through the native proxy: traffic goes through proxy routes registered
    /// per site, while WritePacket discards packets.
    /// </summary>
    public class ProxyVpnDevice : IVpnDevice
    {          
        /// <summary>
        /// The proxy and PAC listeners both use listenHost; each gets its start port plus
        /// maxListenPorts through the native range setters.
        /// </summary>
        public ProxyVpnDevice(IProxyAutoConfig proxyAutoConfig = null, string listenHost = "localhost", ushort listenPort = 3128, ushort listenPacScriptPort = 3198, sbyte maxListenPorts = 10)
        {
            // Initialize Proxy
            GCHandle handle = GCHandle.Alloc(this);
            // The handle allocated above keeps this object reachable from native code; its IntPtr
            // is passed as the error callback parameter.
            _proxyPtr = SdpProxyWrapper.sdp_proxy_new();
            SdpProxyWrapper.sdp_proxy_set_listen_host(_proxyPtr, listenHost);
            SdpProxyWrapper.sdp_proxy_set_pac_listen_host(_proxyPtr, listenHost);
            SdpProxyWrapper.sdp_proxy_set_listen_port_range(_proxyPtr, listenPort, maxListenPorts);
            SdpProxyWrapper.sdp_proxy_set_pac_listen_port_range(_proxyPtr, listenPacScriptPort, maxListenPorts);

            SdpProxyWrapper.sdp_proxy_set_logcallback(_proxyPtr, proxyLogCallback, (int)Log.Level );
            SdpProxyWrapper.sdp_proxy_set_errorcallback(_proxyPtr, proxyErrorCallback, GCHandle.ToIntPtr(handle) );

            SdpProxyWrapper.sdp_proxy_set_paccallback(_proxyPtr, proxyPacCallback);
            _proxyRunning = false;

            // Set default Proxy Configuration    
            _proxyAutoConfig = proxyAutoConfig ?? new NullProxyAutoConfig();
            // These OS settings are kept in a static field and are what Logout writes back when
            // undeploying.
            _currentOsProxyConfig = _proxyAutoConfig.GetOsProxyConfig();

            // Check if user is already using the internal proxy address
            if (_currentOsProxyConfig.AutoConfigUrl.StartsWith($"http://{listenHost}:{listenPacScriptPort}/" ))
            {
                _currentOsProxyConfig.AutoConfigUrl = "";
                _proxyAutoConfig.SetOsProxyConfig(_currentOsProxyConfig);
            }

            // Update proxy with the original pac checking for loop
            SdpProxyWrapper.sdp_proxy_set_current_pac_script(_proxyPtr, _currentOsProxyConfig.GetProxyAutoConfigScript());

            // Update proxy with the original default proxy
            if (_currentOsProxyConfig.HttpProxy.IsEnabled && _currentOsProxyConfig.TotalProxies == 1) // A fixed proxy server should be direct to avoid loop
            {
                // Only a single configured HTTP proxy is handed to the native proxy as an upstream
                // in host:port form, e.g. server proxy.local with port 8080 gives
                // "proxy.local:8080".
                SdpProxyWrapper.sdp_proxy_set_default_proxy(_proxyPtr, _currentOsProxyConfig.HttpProxy.Server + ":" + _currentOsProxyConfig.HttpProxy.Port );
            }

            Log.Info("Running EvsaTix Sdp Proxy");
            // Running the loop on a background thread keeps it from holding the process open;
            // SdpProxyLoop sets _proxyRunning once it starts.
            _sdpProxyThread = new Thread(SdpProxyLoop);
            _sdpProxyThread.IsBackground = true;
            _sdpProxyThread.Start();
        }

        // Remove this device
        ~ProxyVpnDevice()
        {
            // The order stop, join, free means the loop thread has returned from sdp_proxy_run
            // before the native object is released.
            if (_proxyRunning && _proxyPtr != IntPtr.Zero )
            {
                Log.Info("Stopping SdpProxy Loop Thread.");

                SdpProxyWrapper.sdp_proxy_stop(_proxyPtr);
                Log.Info("Waiting for SdpProxy loop thread to stop.");

                _sdpProxyThread.Join();
                SdpProxyWrapper.sdp_proxy_free(_proxyPtr);

                Log.Info("SdpProxy loop thread stopped.");
            }
        }

        // Called when we end a tunnel
        protected static void VpnProxySiteClose(long id, IntPtr param)
        {
            // The parameter is the device handle that ConnectSite passes to sdp_proxy_add_gateway;
            // a zero value is ignored.
            if (param != IntPtr.Zero) // Avoid error after ending application
            {
                GCHandle ptr = GCHandle.FromIntPtr(param);
                var handler = ((ProxyVpnDevice)ptr.Target);
                // Maps the native gateway id back to a site; a site already dropped from the table
                // by Logout or Redeploy yields null, so nothing reconnects.
                var proxySite = handler.GetProxySiteByVpnId(id);

                // While Deploy or Restart is running, Redeploy manages the sites itself, so closes
                // are not turned into reconnects.
                if (!handler.IsRedeploying && (proxySite != null)) //When SDP disconnect but we are not logout
                {
                    Log.Info("Vpn Site '" + proxySite.Name + "' closed. Reconnecting.");
                    handler.ReconnectSite(proxySite);
                }
            }
        }
        
        protected static void VpnProxySiteHandlerControlPacket(long id, IntPtr buf, int len, IntPtr param)
        {
            // Here the parameter is the site handle from ConnectSite, so the target is a
            // VpnProxySite, not the device.
            GCHandle ptr = GCHandle.FromIntPtr(param);
            var site = (VpnProxySite)ptr.Target;

            Log.Debug($"Vpn Control Packet Received on site: '{site.Name}' ControlPacketLen: {len}");

            // Exactly len bytes are copied out of native memory into a managed array before the
            // site sees them.
            byte[] ctrlData = new byte[len];
            Marshal.Copy(buf, ctrlData, 0, len);

            site.HandleControlPacket(ctrlData, len, true);
        }

        protected static void ProxyError(string message, IntPtr param)
        {
            Log.Error("[SDP_PROXY] - Error in proxy: " + message);
        }

        // Proxy callback so it logs with our setup
        protected static void ProxyLog(string message, int level)
        {
            // The integer level is cast to LogLevel, matching the Log.Level the constructor gave
            // the native proxy. Any value outside the enum is still logged, as a warning.
            switch ((LogLevel)level)
            {
                case LogLevel.Debug: Log.Debug("[SDP_PROXY] - " + message); break;
                case LogLevel.Dump: Log.Dump("[SDP_PROXY] - " + message); break;
                case LogLevel.Error: Log.Error("[SDP_PROXY] - " + message); break;
                case LogLevel.Fatal: Log.Fatal("[SDP_PROXY] - " + message); break;
                case LogLevel.Info: Log.Info("[SDP_PROXY] - " + message); break;
                case LogLevel.Trace: Log.Trace("[SDP_PROXY] - " + message); break;
                case LogLevel.Warn: Log.Warn("[SDP_PROXY] - " + message); break;
                default: Log.Warn("[SDP_PROXY] - Invalid Log Level. Message: " + message); break;
            }
        }

        // Called when PAC file has been updated
        protected static void ProxyPacUpdated(string pacurl)
        {
            // This static callback uses the static _proxyAutoConfig. A null or empty URL is
            // ignored. Otherwise the OS gets a fresh config with only the PAC URL and its enabled
            // flag set.
            if (!string.IsNullOrEmpty(pacurl))
            {
                OsProxyConfig osProxyConfig = new OsProxyConfig()
                {
                    AutoConfigUrl = pacurl,
                    IsAutoConfigUrlEnabled = true
                };
                _proxyAutoConfig.SetOsProxyConfig(osProxyConfig);
            }
        }

        // Get proxy information from given id
        public VpnProxySite GetProxySiteByVpnId(long id)
        {
            // The table is keyed by name, so lookup by native id is a linear scan under the table
            // lock; no match returns null.
            lock (_vpnProxySites)
            {
                foreach (var site in _vpnProxySites)
                {
                    if (site.Value.ProxySiteId == id)
                        return site.Value;
                }
            }
            return null;

        }

        // Used to disable client packets from been sent into the tunel
        public bool WritePacket(byte[] pkt, int len)
        {
            // Every packet is accepted and dropped, and success is reported.
            Log.Info("WritePacket: Do Nothing");
            return true;
        }

        // Operation called by redeploy
        public void SetSiteStatus(String site, String gwid, String gwhost, String gwip, VpnSiteStatus status, SslErrorCode error, int protocolVersion)
        {
            // Status updates that arrive with no deployment, before Deploy or after Logout, are
            // dropped.
            if (_vpnDeployment == null)
                return;

            Log.Info($"Update Site Status '{site}' - Status: {status}");

            lock (_sites)
            {
                // Update site status
                foreach (var kv in SiteConfigToDeploy.ConvertToSiteStatus(site, gwid, gwhost, gwip, status, error, protocolVersion))
                {
                    // ConvertToSiteStatus may yield several name/status pairs; each one replaces
                    // the entry for its name.
                    string sn = kv.Key;
                    SiteStatus ss = kv.Value;

                    _sites.Statuses[ sn ] = ss;
                }

                // The event fires while _sites is locked, so handlers see the map as just updated.
                OnSiteStatusChanged?.Invoke(_sites, _ip4, _ip6);
            }
        }

        // Operation called by redeploy
        public void Deploy(string deploymentJson, string p12, string ca)
        {
            // Any null argument rejects the whole deployment; only whether p12 and ca are set is
            // logged, not their contents.
            if (deploymentJson == null || p12 == null || ca == null)
            {
                Log.Warn("Got bad deployment " + deploymentJson + " p12: " + (p12 == null ? "null" : "set") + " ca: " + (ca == null ? "null" : "set"));
                return;
            }

            // Dont do anyting if no info was sent
            if (_vpnDeployment != null && deploymentJson == _jsonDeployment && p12 == _p12 && ca == _ca)
            {
                // Identical strings to the stored deployment mean nothing to do.
                return;
            }

            // Check deployment structure
            VpnDeployment deployment = Serializer.ToObject<VpnDeployment>(deploymentJson, null);
            // A parsed deployment equal to the current one also returns here, before the new p12
            // and ca strings are stored.
            if (deployment.Equals(_vpnDeployment))
                return;

            lock (_redeployLock)
            {
                // Setting the flag stops VpnProxySiteClose from reconnecting sites while Redeploy
                // tears the old ones down.
                _redeploying = true;
            }

            try
            {
                _p12 = p12;
                _ca = ca;
                _jsonDeployment = deploymentJson;
                _vpnDeployment = deployment;

                // Runs on the caller's thread. It blocks until a site registers or every connect
                // thread has ended, and then through the DNS setup.
                Redeploy();
            }
            finally
            {
                lock (_redeployLock)
                {
                    // Cleared in finally so an exception in Redeploy does not leave the device
                    // stuck in redeploy state.
                    _redeploying = false;
                }
            }
        }

        // Used to send a packet to the server. Normally it will end up in SendTo
        public void SendToServer(VpnDriverControlChannelMessageContract contract)
        {
            // The regex masks claimsToken, entitlementToken and untrustedClaimsToken in a copy
            // used only for logging, e.g. "claimsToken":"abc" becomes "claimsToken":"*".
            string dataVpn = Serializer.ToJson(contract);

            // Remove sensitive information
            string dataVpnDebug = Regex.Replace(dataVpn, "\"(claimsToken|entitlementToken|untrustedClaimsToken)\"[^\"]*\"[^\"]*\"", "\"$1\":\"*\"");
            
            bool ret = false;
            lock (_vpnProxySites)
            {
                // SiteId is used as the name key; the dictionary indexer throws
                // KeyNotFoundException for a site not in the table.
                var vpnProxySite = _vpnProxySites[contract.SiteId];
                Log.Debug("SendToServer / " + vpnProxySite.Name + " : " + dataVpnDebug);

                // Only the inner Message is serialized and sent, not the whole contract.
                ret = vpnProxySite.SendTo(Serializer.ToJson(contract.Message), true);
            }
            if (!ret)
            {
                // A failed send is reported with the site id after the table lock has been
                // released.
                OnControlChannelErrorReceived?.Invoke(contract.SiteId);
            }
        }

        // Send reply back to the client
        public void SendTo(string site, string msg)
        {
            Log.Debug("SendTo reply " + msg);
            // Untyped deserialization gives Newtonsoft's token tree, e.g. a JObject for a JSON
            // object, which listeners receive as is.
            object content = JsonConvert.DeserializeObject(msg);

            OnControlChannelMessageReceived?.Invoke(site, content);
        }

        public string Ip6 { get { return _ip6; } }
        public string Ip4 { get { return _ip4; } }
        /// <summary>
        /// Read without taking _redeployLock.
        /// </summary>
        public bool IsRedeploying { get { return _redeploying; } }

        // Operation called by restart
        public void Restart()
        {
            Log.Info("Restarting connection with all sites");

            // Check and set happen under one lock, so a Restart during a deploy or another restart
            // returns without doing anything.
            lock (_redeployLock)
            {
                if( _redeploying )
                    return;

                _redeploying = true;
            }

            // The work runs on a new thread that is not marked background, so Restart returns at
            // once.
            Thread RestartThread = new Thread(delegate ()
            {
                try
                {
                    // With undeploy false, Logout only logs; the old tunnels are closed inside
                    // Redeploy, which resets the native proxy when the table has sites.
                    Logout(false);
                    Thread.Sleep(1000);
                    // newSites false keeps the existing status entries instead of recreating them.
                    Redeploy(false);
                }
                finally
                {
                    lock (_redeployLock)
                    {
                        _redeploying = false;
                    }
                }
            });
            RestartThread.Start();
        }

        // Operation called by logout
        public void Logout( bool undeploy = true )
        {
            Log.Info($"Logout undeploy={undeploy}");

            // Without undeploy, or with no deployment, only the two log lines run.
            if( undeploy && _vpnDeployment != null)
            {
                // Restore normal proxy configuration
                Log.Info($"Restoring OS Proxy Settings: Proxy Auto Config Url: '{_currentOsProxyConfig.AutoConfigUrl}'");
                // Writes back the OS settings saved by the constructor.
                _proxyAutoConfig.SetOsProxyConfig(_currentOsProxyConfig);

                // The local copy keeps the site list reachable after the field is cleared below.
                VpnDeployment vpnDeployment = _vpnDeployment;
                _vpnDeployment = null;
                _p12 = null;
                _ca = null;
                _jsonDeployment = null;
                _ip4 = null;
                _ip6 = null;
                // False makes running ConnectSite loops end after their current attempt and turns
                // later ReconnectSite calls into no-ops.
                _keepConnecting = false;

                // Kill ongoing outgoing traffic
                lock (vpnDeployment?.Sites ?? new List<VpnSite>())
                {
                    Log.Debug("Sites Logout");

                    // Close all tunnels
                    foreach (var vpnSite in vpnDeployment?.Sites ?? new List<VpnSite>() )
                    {
                        // Only sites already in the table are torn down; a site still connecting
                        // is not in it.
                        if( _vpnProxySites.ContainsKey(vpnSite.Name))
                        {
                            var vpnProxySite = _vpnProxySites[vpnSite.Name];

                            if( vpnProxySite != null)
                            {
                                Log.Info("Unregistering site '" + vpnSite.Name + "' from SdpProxy");

                                // The native gateway is removed before the tunnel closes, with a
                                // 500 ms pause per site, so three sites add 1.5 s.
                                SdpProxyWrapper.sdp_proxy_del_gateway(_proxyPtr, vpnProxySite.ProxySiteId);

                                //So server can end tunnel first hopefully
                                Thread.Sleep(500);
                                
                                vpnProxySite.Logout();
                                vpnProxySite.CloseTunnel(true);
                            }
                        }
                    }
                }

                // Listeners get one last "disconnected" status per site before the map is emptied;
                // _ip4 and _ip6 are already null.
                MarkAllSitesDown();

                lock (_sites)
                {
                    // Clear statues
                    _sites.Statuses.Clear();
                    // Locks nest with _sites outside _vpnProxySites.
                    lock (_vpnProxySites)
                    {
                        _vpnProxySites.Clear();
                    }
                }
            }

            Log.Info("Logout finished");
        }

        private void MarkAllSitesDown()
        {
            lock (_sites)
            {
                // Status objects are changed in place; names stay as keys so the map keeps every
                // site.
                foreach (var kv in _sites.Statuses)
                {
                    var host = kv.Key;
                    var status = kv.Value;

                    status.Host = null;
                    status.Ip = null;
                    status.Status = "disconnected";
                    status.ErrorCode = 0;
                }

                OnSiteStatusChanged?.Invoke(_sites, _ip4, _ip6);
            }
        }

        // Re-deploy configuration and reconnect to gateway
        // New site should be true when client is starting tunnel.
        // New site should be false when client is restarating tunnel
        private void Redeploy(bool newSites = true)
        {
            // Redeploy but no deployment scheduled!
            if (_vpnDeployment == null)
            {
                Log.Warn("Deploy nothing");
                return;
            }

            lock (_sites)
            {
                // Initialize status to indicate none is down yet
                if (newSites)
                {
                    // A fresh status per site name replaces any earlier entries, including sites
                    // no longer deployed.
                    _sites.Statuses.Clear();
                    foreach (var vpnSite in _vpnDeployment.Sites)
                    {
                        _sites.Statuses[vpnSite.Name] = new SiteStatus();
                    }
                }
            }

            Log.Info($"Deploying {_vpnDeployment.Sites.Count} sites");
            string ip4 = null;
            string ip6 = null;
            // Must be set before ReconnectSite is called, since ReconnectSite returns at once when
            // it is false.
            _keepConnecting = true;

            if ( _vpnProxySites.Count > 0)
            {
                // The native proxy is reset first; the old sites are then snapshotted and the
                // table cleared under the lock, and closed outside it so slow closes never hold
                // the table lock.
                SdpProxyWrapper.sdp_proxy_reset(_proxyPtr);
                List<VpnProxySite> oldSites;
                lock (_vpnProxySites)
                {
                    oldSites = new List<VpnProxySite>(_vpnProxySites.Values);
                    _vpnProxySites.Clear();
                }
                foreach (var oldSite in oldSites)
                {
                    oldSite.Logout();
                    oldSite.CloseTunnel(true);
                }
            }

            // Register sites in proxy
            foreach (var vpnSite in _vpnDeployment.Sites)
            {
                // The first non-null Ip4 and Ip6 across the sites become the device addresses.
                if (ip4 == null)
                {                  
                    ip4 = vpnSite.Ip4;
                }
                if (ip6 == null)
                {
                    ip6 = vpnSite.Ip6;
                }

                Log.Info($"Site '{vpnSite.Name}' Dynamic routes: {vpnSite.EntitlementBasedRouting}");

                var site = new VpnProxySite(vpnSite, this);

                // Starts a connect thread for the new site and returns after a 50 ms pause.
                ReconnectSite(site);
                _ip4 = ip4;
                _ip6 = ip6;
            }

            Log.Info($"Allocated IPv4: {_ip4} IPv6: {_ip6}");

            // Wait for connection to happen
            bool waitingForConnection = true;
            // This blocks until at least one site has registered, or until no connect thread is
            // still running.
            do
            {
                lock (_vpnProxySites)
                {
                    // Keeps waiting only while no site is registered and some connect thread is
                    // still running. The do-while sleeps at least 500 ms once, and if every site
                    // fails with a certificate error the counter reaches zero and the wait ends
                    // with an empty table.
                    waitingForConnection = (_vpnProxySites.Count == 0) && Volatile.Read(ref _connectingSites) > 0;
                }
                Thread.Sleep(500);
            }
            while (waitingForConnection);

            bool dnsRewritten = false;
            // A null list counts as empty; servers containing ':' are skipped, and none are added
            // when no IPv4 address was allocated.
            foreach (string dnsServer in _vpnDeployment.DnsServers ?? new List<string>() )
            {
                // Only support IPv4 DNS Servers right now
                if (dnsServer.IndexOf(':') == -1 && _ip4 != null )
                {
                    SdpProxyWrapper.sdp_proxy_add_dns_server(_proxyPtr, dnsServer);
                    Log.Info("DNS Server: " + dnsServer);
                    dnsRewritten = true;
                }
            }

            // Only add matching domains where the DNS Server are IPv4
            if (dnsRewritten)
            {
                bool isSpecialDnsSearchDomain = false;

                foreach (var dnsSearchDomain in _vpnDeployment.SearchDomains ?? new List<string>())
                {
                    string dnsServerDomain = dnsSearchDomain;

                    // Check if domain is a special one (to know from which server).
                    if (dnsSearchDomain.StartsWith("dns.server."))
                    {
                        isSpecialDnsSearchDomain = true;

                        // The "dns.server." prefix is 11 characters, so scanning starts right
                        // after it.
                        int startIndex = "dns.server.".Length;

                        // Detect if DNS Domain start with an IPv4 or the domain (so we can match it to an specific DNS Server)
                        if (dnsSearchDomain.IndexOf(':', startIndex) == -1)
                        {
                            // Extract IPv4
                            int dotIndex = 0;
                            int lastDotIndex = startIndex;
                            while (dotIndex < 4 && (lastDotIndex = dnsSearchDomain.IndexOf('.', lastDotIndex + 1)) != -1)
                            {
                                dotIndex++;
                            }
                            dnsServerDomain = dnsSearchDomain.Substring(lastDotIndex + 1);

                            Log.Info("DNS Server: " + dnsSearchDomain.Substring(startIndex, lastDotIndex - startIndex) + " will be used for DNS Search Domain: " + dnsServerDomain);
                        }
                        else
                        {
                            // Extract domain and shorten it removing the subdomain
                            int dotIndex = dnsSearchDomain.IndexOf('.', startIndex);

                            // A ':' marks an address ended by the first dot, e.g.
                            // "dns.server.fd00::1.corp.local" gives server "fd00::1" and domain
                            // "corp.local"; with no dot the entry is rejected.
                            if (dotIndex != -1)
                            {
                                dnsServerDomain = dnsSearchDomain.Substring(dotIndex + 1);

                                Log.Info("DNS Server: " + dnsSearchDomain.Substring(startIndex, dotIndex - startIndex) + " will be used for DNS Search Domain: " + dnsServerDomain);
                            }
                            else
                            {
                                dnsServerDomain = string.Empty;
                                Log.Warn("Invalid DNS Search Domain: " + dnsSearchDomain);
                            }
                        }
                    }

                    // Ordinary search domains pass through unchanged; rejected entries end up
                    // empty and are skipped.
                    if (dnsServerDomain != string.Empty)
                    {
                        SdpProxyWrapper.sdp_proxy_add_dns_search_domain(_proxyPtr, dnsServerDomain);
                        Log.Info("DNS domain: " + dnsServerDomain);
                    }
                }

                // The rewriter gets the full raw lists, including IPv6 servers and the prefixed
                // domains, not the extracted values.
                string dnsConfig = string.Join(",", _vpnDeployment.DnsServers ?? new List<string>());
                string domainConfig = string.Join(",", _vpnDeployment.SearchDomains ?? new List<string>());

                if (isSpecialDnsSearchDomain)
                    SdpProxyWrapper.sdp_proxy_setup_dns_rewriter(_proxyPtr, dnsConfig, domainConfig);
            }
        }

        //Called when we are reconnecting or restarting
        public void ReconnectSite( VpnProxySite site )
        {
            // Once Logout has cleared _keepConnecting, no reconnect starts.
            if (!_keepConnecting)
                return;

            // Check if we are reconnecting and we need to remove proxy registration
            if ( site.ProxySiteId != -1 )
            {
                // ProxySiteId -1 marks a site not registered with the native proxy. A registered
                // one is removed from the proxy, given 500 ms, marked -1 and has its tunnel closed
                // before connecting again.
                SdpProxyWrapper.sdp_proxy_del_gateway(_proxyPtr, site.ProxySiteId);

                //Allow socket to close
                Thread.Sleep(500);
                site.ProxySiteId = -1;
                site.CloseTunnel(true);
                Log.Info("Reconnecting to Site: '" + site.Name + "'");
            }

            // Counting before the thread starts means Redeploy's wait loop can never see zero
            // while this connect is pending; the finally decrements even if ConnectSite throws.
            Interlocked.Increment(ref _connectingSites);
            Thread siteConnectThread = new Thread(delegate ()
            {
                try
                {
                    ConnectSite(site);
                }
                finally
                {
                    Interlocked.Decrement(ref _connectingSites);
                }
            });

            siteConnectThread.IsBackground = true;
            siteConnectThread.Start();
            // The caller pauses 50 ms after each spawn.
            Thread.Sleep(50); //Hack: So site registration is syncronous
        }

        // Connect to a SDP (using OpenSsl), if connection doesn't go well reconnect (if not to fast)
        private void ConnectSite(VpnProxySite site)
        {
            // A Logout that ran before this thread started leaves no deployment, so the connect is
            // dropped.
            if (_vpnDeployment == null)
            {
                Log.Info("Deployment had been aborted. Aborting connection to site " + site.Name);
                return;
            }

            while (_keepConnecting)
            {
                // Each attempt uses the stored p12 and CA strings and blocks until connected or
                // failed.
                SslErrorCode status = site.Connect(_p12, _ca);
                if( status == SslErrorCode.ERR_NONE)
                {
                    // Site connected, Register site in SdpProxy and all routes
                    Log.Info("Site '" + site.Name + "' connected. Registering in SdpProxy");

                    // The site handle becomes the control-packet callback parameter and the device
                    // handle the close callback parameter, matching the casts in the two static
                    // callbacks.
                    GCHandle siteHandle = GCHandle.Alloc(site);
                    GCHandle devHandle = GCHandle.Alloc(this);
                    // Null name or addresses go to native code as empty strings; the returned id
                    // identifies this site in route calls and lookups.
                    site.ProxySiteId = SdpProxyWrapper.sdp_proxy_add_gateway(_proxyPtr, site.Name ?? "", site.Ip4 ?? "",  site.Ip6 ?? "",
                                                                             site.TunnelContext, vpnCtrlCallback, GCHandle.ToIntPtr(siteHandle), vpnCloseCallback, GCHandle.ToIntPtr(devHandle));

                    Log.Info("Site '" + site.Name + "' registered in SdpProxy");

                    // Add Site to lookup table
                    lock (_vpnProxySites)
                    {
                        // Registering by name replaces any earlier entry with the same name.
                        _vpnProxySites[site.Name] = site;
                    }

                    Log.Info("Registering routes for '" + site.Name + "'");

                    // Setup all routes
                    foreach (string r in site.Routes)
                    {
                        string[] nw = r.Split('/');

                        if( (nw[0].IndexOf(':') == -1 && site.Ip4 != null /*ipv4*/) ||
                            (nw[0].IndexOf(':') != -1 && site.Ip6 != null /*ipv6*/))
                        {
                            AddSiteRoute(site.ProxySiteId, r);
                            Log.Debug("Site '" + site.Name + "' Static route: " + r );
                        }
                    }
                                        
                    // Setup all excluded routes
                    foreach (string r in site.ExcludedRoutes)
                    {
                        string[] nw = r.Split('/');

                        if ((nw[0].IndexOf(':') == -1 && site.Ip4 != null /*ipv4*/) ||
                            (nw[0].IndexOf(':') != -1 && site.Ip6 != null /*ipv6*/))
                        {
                            AddSiteExcludedRoute(site.ProxySiteId, r);
                            Log.Debug("Site '" + site.Name + "' Excluded route: " + r);
                        }
                    }

                    // Setup all dynamic routes
                    foreach (string r in site.DynamicRoutes)
                    {
                        string[] nw = r.Split('/');

                        if ((nw[0].IndexOf(':') == -1 && site.Ip4 != null /*ipv4*/) ||
                            (nw[0].IndexOf(':') != -1 && site.Ip6 != null /*ipv6*/))
                        {
                            AddSiteRoute(site.ProxySiteId, r);
                            Log.Debug("Site '" + site.Name + "' Dynamic route: " + r);
                        }
                    }                   
                    // Ends the thread after one successful registration; a later tunnel close
                    // reconnects through VpnProxySiteClose.
                    break;
                }
                else if (status == SslErrorCode.ERR_CONNECT_CLIENT_CERT_ERROR || // Not going to retry if cert has expired / bad / etc
                         status == SslErrorCode.ERR_CONNECT_CA_CERT_ERROR     ||  // Not going to retry if CA has bad cert
                         status == SslErrorCode.ERR_CONNECT_NAME_ERROR)          // Bad Hostname
                {
                    // Certificate, CA and hostname errors end the thread without retrying, leaving
                    // the site unregistered.
                    Log.Warn("Unrecoverable SSL Error while connecting with site. Aborting site connection");
                    break;
                }
                else
                {
                    // Any other failure retries every 2 s for as long as _keepConnecting stays
                    // true.
                    Thread.Sleep(2000);  //Delay for 2 seconds before reconnecting
                }
            }
        }

        // Helper function to add site route to internal proxy
        public void AddSiteRoute(long siteId, string routeIp4)
        {
            if (_proxyPtr != IntPtr.Zero )
            {
                string[] parts = routeIp4.Split('/');
                Log.Debug($"Adding route {routeIp4} through site {siteId}");
                SdpProxyWrapper.sdp_proxy_add_route(_proxyPtr, parts[0], parts[1], siteId);
            }
        }

        // Helper function to add an excluded site route to internal proxy
        public void AddSiteExcludedRoute(long siteId, string routeIp4)
        {
            if (_proxyPtr != IntPtr.Zero)
            {
                // Same "address/prefix" split as AddSiteRoute, but the route is registered as
                // excluded for the site.
                string[] parts = routeIp4.Split('/');
                Log.Debug($"Adding Excluded route {routeIp4} through site {siteId}");
                SdpProxyWrapper.sdp_proxy_add_excluded_route(_proxyPtr, parts[0], parts[1], siteId);
            }
        }

        // Helper function to remove site route from internal proxy
        public void RemoveSiteRoute(long siteId, string routeIp4)
        {
            if (_proxyPtr != IntPtr.Zero)
            {
                // Same split as AddSiteRoute; removes the route for the given site id.
                string[] parts = routeIp4.Split('/');
                Log.Debug($"Removing route {routeIp4} from site {siteId}");
                SdpProxyWrapper.sdp_proxy_del_route(_proxyPtr, parts[0], parts[1], siteId);
            }
        }

        // Start Proxying server
        private void SdpProxyLoop()
        {
            // Set before the blocking native run so the finalizer knows to stop and join this
            // thread.
            _proxyRunning = true;

            // A non-zero result throws on the loop thread, and _proxyRunning then stays true.
            if (_proxyPtr != IntPtr.Zero && SdpProxyWrapper.sdp_proxy_run(_proxyPtr) != 0)
                throw new ApplicationException("SdpProxy Aborted!");
            _proxyRunning = false;
        }

        /// <summary>
        /// Written only under _redeployLock; read without it through IsRedeploying.
        /// </summary>
        private bool _redeploying;
        private Thread _sdpProxyThread;
        private readonly Sites _sites = new Sites();
        /// <summary>
        /// Registered sites keyed by site name; the dictionary itself serves as the lock.
        /// </summary>
        private readonly Dictionary<String, VpnProxySite> _vpnProxySites = new Dictionary<string, VpnProxySite>();
        private VpnDeployment _vpnDeployment;

        /// <summary>
        /// Static, so every instance and the static PAC callback share the provider and saved OS
        /// settings last set by a constructor.
        /// </summary>
        private static IProxyAutoConfig _proxyAutoConfig;
        private static OsProxyConfig _currentOsProxyConfig;

        /// <summary>
        /// The last accepted deployment JSON, p12 and CA, compared by Deploy to skip repeats; p12
        /// and CA are also used by every connect attempt.
        /// </summary>
        private string _jsonDeployment;
        private string _p12;
        private string _ca;
        private string _ip4;
        private string _ip6;
        private readonly object _redeployLock = new object();

        //ctrlCallback that will be transformed into a C style function pointer for SdpProxyWrapper
        private static readonly SdpProxyWrapper.VpnCtrlCallback vpnCtrlCallback = VpnProxySiteHandlerControlPacket;

        //close callback that will be transformed into a C style function pointer for SdpProxyWrapper
        private static readonly SdpProxyWrapper.VpnCloseCallback vpnCloseCallback = VpnProxySiteClose;

        //proxy log callback that will be transformed into a C style function pointer for SdpProxyWrapper
        private static readonly SdpProxyWrapper.ProxyLogCallback proxyLogCallback = ProxyLog;

        //proxy error callback that will be transformed into a C style function pointer for SdpProxyWrapper
        private static readonly SdpProxyWrapper.ProxyErrorCallback proxyErrorCallback = ProxyError;

        //AutoConfig callback that will be transformed into a C style function pointer for SdpProxyWrapper
        private static readonly SdpProxyWrapper.ProxyPacCallback proxyPacCallback = ProxyPacUpdated;

        // Pointer to Proxy C handler
        private readonly IntPtr _proxyPtr  = IntPtr.Zero;

        /// <summary>
        /// True from SdpProxyLoop's start until sdp_proxy_run returns zero; the finalizer only
        /// cleans up while it is true.
        /// </summary>
        private bool _proxyRunning;

        // This is used to know if we need to shutdown the tunnel
        private bool _keepConnecting = true;

        // Number of site connect threads still running
        private int _connectingSites;

        // Events
        public event OnProxySiteStatusChangedDelegate OnSiteStatusChanged;
        /// <summary>
        /// Raised by SendTo with the site name and the deserialized reply.
        /// </summary>
        public event OnProxyControlChannelMessageReceivedDelegate OnControlChannelMessageReceived;
        /// <summary>
        /// Raised by SendToServer with the site id when the site's SendTo returns false.
        /// </summary>
        public event OnProxyControlChannelErrorReceivedDelegate OnControlChannelErrorReceived;
    }
}
