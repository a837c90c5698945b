/*
 * Models one VPN site, deserialized from JSON, and runs its tunnel: a background thread picks a
 * gateway, opens a TLS or DTLS tunnel through the OpenSslWrapper shim, and loops reading packets
 * until the tunnel fails or the site is logged out, then reconnects after a pause. Incoming
 * control packets (first byte 0xFA) are handled here: readiness, ping, rules, JSON-RPC, dynamic
 * routes, fragment reassembly and per-gateway app health. Other packets go to the IVpnDevice.
 * Outgoing JSON-RPC goes through SendTo, which compresses or fragments as needed and caches login
 * tokens so ResendCachedTokens can replay them after a reconnect. GetMostSpecificRoute does a
 * longest-prefix match over the static and dynamic routes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Shared.Client.Spa;
using Shared.Openssl;
using Shared.Utility;
using Shared.Utility.Url;
using Version=Shared.Utility.Version.ApplicationVersion;

namespace Shared.Vpn
{
    /// <summary>
    /// Configuration members are read-only and set only by the JSON constructor. The connection,
    /// fragment and token fields are mutable state shared between the connection thread and callers
    /// of SendTo, WritePacket, Logout and CloseTunnel.
    /// </summary>
    [DataContract]
    public class VpnSite
    {
        /// <summary>
        /// A control message starts with a 4-byte header: the 0xFA type byte, a subtype byte, and a
        /// 16-bit big-endian data length. A JSON-RPC or routes payload then starts with one
        /// compression byte.
        /// </summary>
        private const Int32 CTRL_MSG_HDR_SIZE = 4;
        private const Int32 CTRL_COMPRESSION_HDR_SIZE = 1;
        /// <summary>
        /// A fragment header follows the control header: inner subtype, compression code, then a
        /// 32-bit big-endian count of the data bytes that remain after this fragment.
        /// </summary>
        private const Int32 CTRL_FRAGMENT_HDR_SIZE = 6;
        private const Int32 TLS_RECORD_SIZE = 16384;
        /// <summary>
        /// 65529 + 6-byte fragment header = 65535, so a full fragment still fits the 16-bit length
        /// field. MAX_PACKET_SIZE is 65535 plus the 4-byte control header.
        /// </summary>
        private const Int32 MAX_FRAGMENT_DATA_LEN = 65529;
        private const Int32 MAX_PACKET_SIZE = 65539;
        /// <summary>
        /// Subtype values are compared against byte 1 of a control packet. Subtypes with no case in
        /// HandleControlPacket are accepted and do nothing.
        /// </summary>
        private const byte VpnTypeCtrl = 0xFA;
        private const byte VpnSubTypeReady = 0;
        private const byte VpnSubTypeStatistics = 1;
        private const byte VpnSubTypePing = 2;
        private const byte VpnSubTypePong = 3;
        private const byte VpnSubTypeRulesInPlace = 4;
        private const byte VpnSubTypeRoutes = 5;
        private const byte VpnSubTypeIpStates = 6;
        private const byte VpnSubTypeJsonRpc = 7;
        private const byte VpnSubTypeFragment = 8;
        private const byte VpnSubTypeAppHealth = 9;
        private const byte Uncompressed = 0x00;
        private const byte ZlibCompression = 0x02;
        /// <summary>
        /// Address-family tags that open each record in a ROUTES message.
        /// </summary>
        private const byte IpRouteInet4 = 0x04;
        private const byte IpRouteInet6 = 0x06;

        /// <summary>
        /// Most recently started connection thread. RunConnection uses it only to tell whether an
        /// earlier connection needs tearing down first, and CloseTunnel clears it.
        /// </summary>
        private Thread _connectionThread;
        /// <summary>
        /// Volatile so that an older connection thread sees it was replaced and leaves its retry
        /// loop.
        /// </summary>
        private volatile Thread _activeConnectionThread;
        /// <summary>
        /// Native tunnel handle from shim_connect; IntPtr.Zero means no tunnel. RunPacketLoop keeps
        /// a snapshot and stops once this field no longer equals it.
        /// </summary>
        private IntPtr _tunnelCtx = IntPtr.Zero;
        private VpnGateway _currentGateway;
        private String _currentHost;
        private String _currentIP;
        /// <summary>
        /// Gates WritePacket: outbound packets are dropped until a RULES message arrives, and
        /// CloseTunnel clears it again.
        /// </summary>
        private Boolean _tunnelRulesReady = false;
        private int _protocolVersion;
        /// <summary>
        /// Set true when a connection thread starts. Cleared by Logout or by an authentication or
        /// verification failure, which ends both the packet loop and the retry loop.
        /// </summary>
        private Boolean _keepConnecting = false;
        private IVpnDevice _vpn;
        /// <summary>
        /// Replaced as a whole by UpdateDynamicRoutes rather than edited in place.
        /// </summary>
        private List<string> _dynamicRoutes = new List<string>();

        /// <summary>
        /// Fragment reassembly state. fragmentPacketPos == 0 means no message is being assembled,
        /// so the next fragment is taken as the first of a new message.
        /// </summary>
        private byte[] fragmentPacket;
        private uint fragmentPacketPos;
        private uint fragmentTotalLength;
        private byte fragmentSubtype;
        private byte fragmentCompression;
        
        /// <summary>
        /// Tokens cached from outgoing login or update-tokens calls, replayed once by
        /// ResendCachedTokens after a successful connect.
        /// </summary>
        private string entitlementToken;
        private string claimsToken;
        private string untrustedClaimsToken;
        private int tokenVersion;

        /// <summary>
        /// Returns the live list. After a route update it is the list that UpdateDynamicRoutes
        /// received.
        /// </summary>
        public List<string> DynamicRoutes => _dynamicRoutes;
        
        [DataMember]
        public string Name { get; }

        [DataMember(EmitDefaultValue = false)]
        public string Ip4 { get; }

        [DataMember(EmitDefaultValue = false)]
        public string Ip6 { get; }

        [DataMember]
        public List<string> Routes { get; }

        [DataMember]
        public List<VpnGateway> Gateways { get; }

        [DataMember]
        public List<string> ExcludedRoutes { get; }

        [DataMember]
        public SpaConfigWithMode SpaConfigWithMode { get; }

        [DataMember]
        public bool EntitlementBasedRouting { get; }

        /// <summary>
        /// Stores the given lists and config objects as passed, without copying them.
        /// </summary>
        [JsonConstructor]
        public VpnSite(string name, String ip4, String ip6, List<string> routes, List<VpnGateway> gateways,
            List<string> excludedRoutes, SpaConfigWithMode spaConfigWithMode, bool entitlementBasedRouting)
        {
            Name = name;
            Ip4 = ip4;
            Ip6 = ip6;
            Routes = routes;
            Gateways = gateways;
            ExcludedRoutes = excludedRoutes;
            SpaConfigWithMode = spaConfigWithMode;
            EntitlementBasedRouting = entitlementBasedRouting;
        }

        /// <summary>
        /// Only null counts as missing, so an empty string still counts as an address of that
        /// family.
        /// </summary>
        public bool HasIP(bool ipv4)
        {
            if (ipv4 && Ip4 != null)
                return true;
            if (!ipv4 && Ip6 != null)
                return true;
            return false;
        }

        /// <summary>
        /// Resolves a gateway hostname to one address string. A literal IP is returned unchanged.
        /// For a name, one resolved address is chosen at random, spreading connections across hosts
        /// that share it. On the caught socket and IO failures it logs and returns an empty string.
        /// AggregateException.Handle rethrows if any inner exception is not a SocketException.
        /// </summary>
        private String Lookup(String host)
        {
            IPAddress founderIp;
            if (IPAddress.TryParse(host, out founderIp))
                return host;

            try
            {
                DNSLookup.Resolve(host, 10, out IPHostEntry ipHostEntry);
                Random rnd = new Random();
                return ipHostEntry.AddressList[rnd.Next(ipHostEntry.AddressList.Length)].ToString();
            }
            catch (SocketException e)
            {
                OpenSslWrapper.shim_log_device("lookup of " + host + " failed: " + e.Message);
            }
            catch (AggregateException ex)
            {
                ex.Handle((e) =>
                {
                    if (e is SocketException)
                    {
                        OpenSslWrapper.shim_log_device("lookup of " + host + " failed: " + e.Message);
                        return true;
                    }

                    return false;
                });
            }
            catch (IOException e)
            {
                OpenSslWrapper.shim_log_device("lookup of " + host + " failed: " + e.Message);
            }

            return ("");
        }

        /// <summary>
        /// Records tokens from an outgoing JSON-RPC message whose method is login or update-tokens.
        /// Each token is overwritten only when the message carries it, so an update with only
        /// claimsToken keeps the earlier entitlementToken. Any parse failure, such as non-JSON text
        /// or missing params, is logged and swallowed, so SendTo still sends the message.
        /// </summary>
        private void UpdateCachedTokens(string msg)
        {
            try
            {
                dynamic parsed = JsonConvert.DeserializeObject(msg);
                string method = parsed["method"];
                Log("UpdateCachedTokens: method: " + method);
                if (method != "login" && method != "update-tokens")
                    return;
                // save calling methods params
                var params2 = parsed["params"];
                entitlementToken = (string)params2["entitlementToken"] ?? entitlementToken;
                claimsToken = (string)params2["claimsToken"] ?? claimsToken;
                untrustedClaimsToken = (string)params2["untrustedClaimsToken"] ?? untrustedClaimsToken;
                if (params2["version"] != null)
                {
                    tokenVersion = (int)params2["version"];
                }
                Log("UpdateCachedTokens: updated");
            }
            catch (Exception ex)
            {
                Log("UpdateCachedTokens, got exception: " + ex);
            }
        }

        /// <summary>
        /// Builds a JSON-RPC login from whatever tokens are cached and sends it uncached, so it
        /// does not re-record itself. Nothing is sent when no token is cached. version is added
        /// only when positive.
        /// </summary>
        private void ResendCachedTokens()
        {
            Log("ResendCachedTokens");
            JObject loginParams = new JObject();
            if (entitlementToken != null)
            {
                loginParams.Add("entitlementToken", entitlementToken);
            }
            if (claimsToken != null)
            {
                loginParams.Add("claimsToken", claimsToken);
            }
            if (untrustedClaimsToken != null)
            {
                loginParams.Add("untrustedClaimsToken", untrustedClaimsToken);
            }

            if (loginParams.Count > 0)
            {
                if (tokenVersion > 0)
                {
                    loginParams.Add("version", tokenVersion);
                }

                JObject loginRequest = new JObject();
                loginRequest.Add("jsonrpc", "2.0");
                loginRequest.Add("method", "login");
                loginRequest.Add("params", loginParams);
                loginRequest.Add("id", 13377331);

                var loginRequestString = loginRequest.ToString();
                SendTo(loginRequestString, false);
            }

            // The cache is emptied whether or not the send worked, so a later reconnect replays
            // nothing unless new tokens were cached in between.
            ResetCachedTokens();
        }
        
        private void ResetCachedTokens()
        {
            entitlementToken = null;
            claimsToken = null;
            untrustedClaimsToken = null;
            tokenVersion = 0;
        }

        /// <summary>
        /// Chooses the gateway for the next connect. The eligible set is every gateway whose last
        /// failure is at least 30 seconds old (DeadAt of MinValue always qualifies) and whose
        /// AppsUnhealthy equals the lowest value. One is picked at random, weighted by Weight.
        /// Gateways.Min throws if the list is empty.
        /// </summary>
        private VpnGateway PickGateway()
        {
            /* Pick gateway with fewest dead apps */
            uint lowestAppsUnhealthy = Gateways.Min(gw => gw.AppsUnhealthy);

            /* Try to pick randomly, weighted by configured weights, of all gateways with least dead apps and 30 seconds since last failed. */
            int totalWeight = 0;
            // Both loops must apply the same filter, otherwise the running sums in the second loop
            // would not line up with the mark.
            foreach (var gateway in this.Gateways)
            {
                if (DateTime.Now.Subtract(gateway.DeadAt).TotalSeconds >= 30 &&
                    gateway.AppsUnhealthy <= lowestAppsUnhealthy)
                    totalWeight += gateway.Weight;
            }

            if (totalWeight > 0)
            {
                // Weighted draw: with eligible weights 1 and 3, totalWeight is 4 and mark is 0..3.
                // Mark 0 returns the first gateway (running sum 1 > 0), and marks 1 to 3 return
                // the second (running sum 4).
                int mark = new Random().Next(0, totalWeight);
                totalWeight = 0;
                foreach (var gateway in this.Gateways)
                {
                    if (DateTime.Now.Subtract(gateway.DeadAt).TotalSeconds < 30 ||
                        gateway.AppsUnhealthy > lowestAppsUnhealthy)
                       continue;
                    totalWeight += gateway.Weight;
                    if (totalWeight > mark)
                        return gateway;
                }
            }

            // pick least bad of remaining
            VpnGateway bestGateway = null;
            // Reached when nothing is eligible or all eligible weights are zero. If the lowest
            // unhealthy count is 0, pick the gateway that failed longest ago (earliest DeadAt);
            // otherwise pick the one with the fewest unhealthy apps. On ties the earlier gateway
            // in the list wins.
            if (lowestAppsUnhealthy == 0)
            {
                bestGateway = this.Gateways.Aggregate(bestGateway, (best, next) =>
                    (best == null || best.DeadAt > next.DeadAt) ? next : best, best => best);
            }
            else
            {
                bestGateway = this.Gateways.Aggregate(bestGateway, (best, next) =>
                        (best == null || best.AppsUnhealthy > next.AppsUnhealthy) ? next : best,
                    best => best);
            }

            return bestGateway;
        }

        /// <summary>
        /// Makes one connection attempt and reports the outcome through SetSiteStatus. Returns true
        /// only when shim_connect produced a tunnel handle.
        /// </summary>
        private Boolean Connect(String p12, String ca, IVpnDevice vpn)
        {
            this._vpn = vpn;

            this._currentGateway = PickGateway();
            // Clears the chosen gateway's health and failure marks, so old reports about it do not
            // trigger a switch right after connecting.
            this._currentGateway.AppsTotal = 0;
            this._currentGateway.AppsUnhealthy = 0;
            this._currentGateway.AppsHealthTime = DateTime.MinValue;
            this._currentGateway.DeadAt = DateTime.MinValue;
            this._currentIP = Lookup(this._currentGateway.Hostname);
            // _currentHost holds the hostname only when Lookup changed it, including when Lookup
            // returned an empty string. It is empty when the configured hostname was already a
            // literal IP.
            this._currentHost = (this._currentIP != this._currentGateway.Hostname) ? this._currentGateway.Hostname : "";

            Log(String.Format("Connecting to {0}:{1} ({2}) with {3}.", this._currentHost, this._currentGateway.Port,
                this._currentIP, this._currentGateway.Protocol));
            // The DTLS flag comes from the gateway's protocol string. SPA fields are
            // null-conditional, so a site without SPA config passes nulls.
            this._tunnelCtx = OpenSslWrapper.shim_connect(this._currentHost, this._currentIP,
                this._currentGateway.Port, 30, true, this._currentGateway.Protocol.Equals("dtls"), p12, ca,
                this.SpaConfigWithMode?.Mode.ToLower(), this.SpaConfigWithMode?.Name,
                this.SpaConfigWithMode?.Key, Version.Current().Version, out OpenSslError tunnel_error);

            if (this._tunnelCtx == IntPtr.Zero)
            {
                // Marking the gateway dead keeps PickGateway away from it for the next 30 seconds.
                _currentGateway.DeadAt = DateTime.Now;
                _vpn.SetSiteStatus(Name, null, null, null, VpnSiteStatus.Down, tunnel_error.error_code, 0);
                // These errors will not clear up by retrying, so the retry loop in
                // RunConnectionThread stops after this attempt.
                if (tunnel_error.error_code == SslErrorCode.VERIFY_ERROR ||
                    tunnel_error.error_code == SslErrorCode.AUTHENTICATION_FAILED ||
                    tunnel_error.error_code == SslErrorCode.AUTHENTICATION_REVOKED)
                {
                    this._keepConnecting = false;
                }

                Log(String.Format("Connection to {0} failed with {1}.", this._currentHost,
                    tunnel_error.error_code));
                return false;
            }

            _protocolVersion = OpenSslWrapper.shim_get_protocol_version(_tunnelCtx);
            // Tokens are replayed before the site is reported Connected. The Up status only comes
            // later, with the READY control message.
            ResendCachedTokens();
            this._vpn.SetSiteStatus(Name, this._currentGateway.Id, this._currentHost, this._currentIP,
                VpnSiteStatus.Connected, SslErrorCode.NO_ERROR, _protocolVersion);
            return true;
        }

        /// <summary>
        /// Starts a new connection thread. If an earlier one exists, it is logged out and its
        /// tunnel closed first. The old thread then sees _activeConnectionThread changed and
        /// _tunnelCtx cleared, and exits. That Logout also empties the token cache.
        /// </summary>
        public void RunConnection(String p12, String ca, IVpnDevice vpn)
        {
            if (_connectionThread != null)
            {
                Logout();
                CloseTunnel(true);
            }

            _connectionThread = new Thread(() => { RunConnectionThread(p12, ca, vpn); });
            _activeConnectionThread = _connectionThread;
            _connectionThread.Start();
        }

        /// <summary>
        /// Retry loop for one connection thread: connect, run the packet loop until it returns,
        /// then pause and try again while _keepConnecting holds and this thread is still the active
        /// one.
        /// </summary>
        private void RunConnectionThread(String p12, String ca, IVpnDevice vpn)
        {
            this._keepConnecting = true;
            DateTime lastConnect = DateTime.MinValue;
            while (this._keepConnecting && _activeConnectionThread == Thread.CurrentThread)
            {
                /* Connect and loop dumping data in and out. Log and exit on error */
                Log("Connect...");
                lastConnect = DateTime.Now;
                if (Connect(p12, ca, vpn))
                {
                    /* Returns if tunnel failed, or we were told to disconnect */
                    RunPacketLoop();
                }

                /* if we got disconnected because of logout or unable to connect, we are done */
                if (this._keepConnecting)
                {
                    // Back-off is measured from the start of the attempt. A connect that fails at
                    // once, or a session shorter than 30 seconds, waits 10 seconds. A session that
                    // ran, for example, five minutes before dropping waits 3 seconds.
                    if (DateTime.Now.Subtract(lastConnect).TotalSeconds < 30)
                    {
                        Thread.Sleep(10 * 1000);
                    }
                    else
                    {
                        Thread.Sleep(3 * 1000);
                    }
                }
            }
        }

        /// <summary>
        /// Only sets flags. The packet loop notices at its next iteration, and the tunnel is closed
        /// as that loop ends.
        /// </summary>
        public void Logout()
        {
            Log("Logout");
            _keepConnecting = false;
            ResetCachedTokens();
        }

        private void Log(string msg)
        {
            OpenSslWrapper.shim_log_device("[" + Name + "] " + msg);
        }

        /// <summary>
        /// Empty, so debug messages are discarded, though callers still build their strings.
        /// </summary>
        private void LogD(string msg)
        {
        }

        private static Boolean IsIP4Routeable(byte[] addr)
        {
            if (addr[0] == 0 || addr[0] == 127 ||
                (addr[0] == 0xff && addr[1] == 0xff && addr[2] == 0xff && addr[3] == 0xff) ||
                ((addr[0] & 0xf0) == 0xe0) ||
                (addr[0] == 169 && addr[1] == 254))
                return false;
            return true;
        }

        /// <summary>
        /// Rejects ff00::/8 multicast, fe80::/10 link-local, 2002::/16 and 2001:0000::/32. The loop
        /// then rejects :: (all 16 bytes zero) and ::1 (only the last byte nonzero, and equal to
        /// 1).
        /// </summary>
        private static Boolean IsIP6Routeable(byte[] addr)
        {
            if (addr[0] == 0xff || (addr[0] == 0xfe && (addr[1] & 0xc0) == 0x80) ||
                (addr[0] == 0x20 && (addr[1] == 0x2 || (addr[1] == 0x1 && addr[2] == 0 && addr[3] == 0))))
                return false;
            int i = 0;
            for (i = 0; i < 16; i++)
                if (addr[i] != 0) break;
            if (i == 16 || (i == 15 && addr[15] == 1))
                return false;
            return true;
        }

        /// <summary>
        /// Dispatches one control packet on its subtype byte. Returns false only to ask
        /// RunPacketLoop to drop the connection, which happens after a bad app-health comparison.
        /// Malformed or unknown packets are ignored and return true. With checkHeader false, the
        /// data length is taken from len instead of the header, which lets reassembled messages
        /// longer than 65535 bytes pass through.
        /// </summary>
        private Boolean HandleControlPacket(byte[] packet, int len, Boolean checkHeader = false)
        {
            Int32 datalen;
            if (len < 4)
                return true;

            if (checkHeader)
            {
                // With checkHeader set, the big-endian length must match exactly: for len 20,
                // bytes 2..3 must read 16.
                datalen = packet[2] * 256 + packet[3];
                if (datalen + 4 != len)
                    return true;
            }
            else
            {
                datalen = len - 4;
            }

            switch (packet[1])
            {
                case VpnSubTypeReady:
                    Log("READY");
                    _vpn.SetSiteStatus(Name, _currentGateway.Id, _currentHost, _currentIP, VpnSiteStatus.Up,
                        SslErrorCode.NO_ERROR, _protocolVersion);
                    break;
                case VpnSubTypePing:
                    /* Respond to pings */
                    LogD("PING");
                    // The ping buffer is reused: only the subtype is changed, and the same len
                    // bytes go back as the pong.
                    packet[1] = VpnSubTypePong;
                    OpenSslWrapper.shim_write(_tunnelCtx, packet, len, 0);
                    LogD("sent PONG back");
                    break;
                case VpnSubTypePong:
                    LogD("PONG");
                    break;
                case VpnSubTypeRulesInPlace:
                    Log("RULES");
                    // Once set, the flag stays true until CloseTunnel, so repeated RULES messages
                    // change nothing.
                    if (!_tunnelRulesReady)
                    {
                        _tunnelRulesReady = true;
                    }

                    break;
                case VpnSubTypeJsonRpc:
                    Log("JSONRPC");

                    // Needs at least the compression byte plus one payload byte.
                    if (datalen < 2)
                    {
                        Log(String.Format("Bad JSONRPC message, datalen={0}", datalen));
                        break;
                    }

                    byte compression = packet[4];
                    LogD("Compression: " + compression);
                    byte[] buffer = packet;
                    int sendp = 5;
                    // The payload starts at byte 5, after the compression byte, so datalen now
                    // counts payload bytes only.
                    datalen -= 1;
                    if (compression == Uncompressed)
                    {
                    }
                    else if (compression == ZlibCompression)
                    {
                        LogD("got compressed sendto");
                        // The output buffer is 64 times the compressed size, for example 6400
                        // bytes for 100 compressed bytes. A negative return from shim_unpack is
                        // treated as failure.
                        byte[] uncompressed = new byte[datalen * 64];
                        datalen = OpenSslWrapper.shim_unpack(compression, buffer, sendp, datalen, uncompressed,
                            uncompressed.Length);
                        if (datalen < 0)
                        {
                            Log("Failed to unpack sendto");
                            break;
                        }

                        buffer = uncompressed;
                        sendp = 0;
                    }
                    else
                    {
                        Log("Unsupported compression type");
                        break;
                    }

                    // The payload is decoded as ASCII and handed to the device keyed by site name.
                    _vpn.SendTo(Name, Encoding.ASCII.GetString(buffer, sendp, datalen));
                    break;
                case VpnSubTypeRoutes:
                    Log("ROUTES");
                    // ROUTES messages are ignored unless the site uses entitlement-based routing.
                    // An empty payload counts as an uncompressed, empty route list, which can
                    // clear every dynamic route.
                    if (EntitlementBasedRouting)
                    {
                        byte compression2 = (datalen > 0) ? packet[4] : Uncompressed;
                        LogD("Compression: " + compression2);
                        byte[] buffer2 = packet;
                        int sendp2 = 5;
                        int datalen2 = (datalen > 0) ? datalen - 1 : 0;
                        if (compression2 == Uncompressed)
                        {
                        }
                        else if (compression2 == ZlibCompression)
                        {
                            LogD("got compressed routes");
                            byte[] uncompressed = new byte[datalen2 * 64];
                            datalen2 = OpenSslWrapper.shim_unpack(compression2, buffer2, sendp2, datalen2, uncompressed,
                                uncompressed.Length);
                            if (datalen2 < 0)
                            {
                                Log("Failed to unpack routes");
                                break;
                            }

                            buffer2 = uncompressed;
                            sendp2 = 0;
                        }
                        else
                        {
                            Log("Unsupported compression type");
                            break;
                        }

                        var buffer3 = new List<string>();
                        int routesLen = sendp2 + datalen2;
                        while (sendp2 < routesLen)
                        {
                            String newroute = null;
                            if (sendp2 + 2 > routesLen)
                            {
                                Log(String.Format("Short route data in ROUTES message, {0}/{1}", sendp2, routesLen));
                                break;
                            }

                            byte af = buffer2[sendp2];
                            int cidr = buffer2[sendp2 + 1];
                            sendp2 += 2;

                            if (af == IpRouteInet4 && cidr < 33)
                            {
                                if (sendp2 + 4 > routesLen)
                                {
                                    Log(String.Format("Short IPv4 route data in ROUTES message, {0}/{1}", sendp2,
                                        routesLen));
                                    break;
                                }

                                byte[] addr = new byte[4];
                                Array.Copy(buffer2, sendp2, addr, 0, 4);
                                // A record is skipped, but its bytes are still consumed, when the
                                // site has no address of that family, the prefix is 0, or the
                                // address is not routeable.
                                if (Ip4 != null && cidr > 0 && IsIP4Routeable(addr))
                                    newroute = new IPAddress(addr) + "/" + cidr;
                                sendp2 += 4;
                            }
                            else if (af == IpRouteInet6 && cidr < 129)
                            {
                                if (sendp2 + 16 > routesLen)
                                {
                                    Log(String.Format("Short IPv6 route data in ROUTES message, {0}/{1}", sendp2,
                                        routesLen));
                                    break;
                                }

                                byte[] addr = new byte[16];
                                Array.Copy(buffer2, sendp2, addr, 0, 16);
                                if (Ip6 != null && cidr > 0 && IsIP6Routeable(addr))
                                    newroute = new IPAddress(addr) + "/" + cidr;
                                sendp2 += 16;
                            }
                            else
                            {
                                // Also reached for a known family whose prefix is too long for it,
                                // such as a v4 prefix of 33.
                                Log("Got illegal address family");
                                break;
                            }

                            // add new route to list of dynamic routes
                            if (newroute != null && !buffer3.Exists(x => x.Equals(newroute)))
                            {
                                buffer3.Add(newroute);
                                LogD("Got dynamic route: " + newroute);
                            }
                        }

                        Log($"Got {buffer3.Count} dynamic routes");
                        // The device is restarted only when the set of dynamic routes actually
                        // changed.
                        if (UpdateDynamicRoutes(buffer3))
                        {
                            _vpn.Restart();
                        }
                    }

                    break;

                // The threshold is 11 bytes, counting the 6-byte fragment header. A rejected
                // fragment also discards any partly assembled message.
                case VpnSubTypeFragment: {
                        /* handle fragments */
                        if (datalen <= CTRL_MSG_HDR_SIZE + CTRL_FRAGMENT_HDR_SIZE + CTRL_COMPRESSION_HDR_SIZE)
                        {
                            Log("Too short fragment");
                            fragmentPacketPos = 0;
                            fragmentPacket = null;
                            return true;
                        }

                        // The field at byte 6 counts the data bytes that follow this fragment. The
                        // first fragment's value plus its own data length gives the total message
                        // size.
                        var fragmentPos = GetUInt32(packet, 6);
                        var fragmentDataLen =
                            (uint)(datalen - CTRL_FRAGMENT_HDR_SIZE);
                        // Totals close to Int32.MaxValue are refused, so that the buffer size and
                        // the int casts below stay valid. The first buffer only holds this
                        // fragment, plus 5 bytes reserved for the rebuilt header.
                        if (fragmentPacketPos == 0)
                        {
                            if ((ulong)fragmentPos + fragmentDataLen >
                                (ulong)(Int32.MaxValue - CTRL_COMPRESSION_HDR_SIZE - CTRL_MSG_HDR_SIZE))
                            {
                                Log("Too large fragmented message");
                                fragmentPacket = null;
                                return true;
                            }

                            fragmentSubtype = packet[4];
                            fragmentCompression = packet[5];
                            fragmentTotalLength = fragmentPos + fragmentDataLen;
                            fragmentPacket = new byte[CTRL_COMPRESSION_HDR_SIZE + CTRL_MSG_HDR_SIZE +
                                                      fragmentDataLen];
                        }
                        else
                        {
                            // A later fragment must match the first one's subtype and compression,
                            // must fit within what remains, and its own data plus its trailing
                            // count must equal the bytes still expected. For a 100000-byte message
                            // sent as 65529 + 34471, the first fragment carries 34471 and the
                            // second carries 0.
                            if (packet[4] != fragmentSubtype || packet[5] != fragmentCompression ||
                                fragmentDataLen > fragmentTotalLength - fragmentPacketPos ||
                                fragmentTotalLength - fragmentPacketPos != fragmentPos + fragmentDataLen)
                            {
                                Log("Out of order fragment");
                                fragmentPacketPos = 0;
                                fragmentPacket = null;
                                return true;
                            }
                        }

                        long requiredLen = CTRL_COMPRESSION_HDR_SIZE + CTRL_MSG_HDR_SIZE +
                                           (long)fragmentPacketPos + fragmentDataLen;
                        if (fragmentPacket.Length < requiredLen)
                        {
                            // The buffer doubles but never exceeds 5 + total. In the example
                            // above, 65534 would double to 131068 but is capped at 100005.
                            long grownLen = Math.Min(Math.Max(requiredLen, (long)fragmentPacket.Length * 2),
                                CTRL_COMPRESSION_HDR_SIZE + CTRL_MSG_HDR_SIZE + (long)fragmentTotalLength);
                            Array.Resize(ref fragmentPacket, (int)grownLen);
                        }

                        // Fragment data starts at byte 10 (4 + 6) and lands after the 5 reserved
                        // bytes, at the current write position.
                        Array.Copy(packet, CTRL_FRAGMENT_HDR_SIZE + CTRL_MSG_HDR_SIZE,
                            fragmentPacket, CTRL_COMPRESSION_HDR_SIZE + CTRL_MSG_HDR_SIZE + fragmentPacketPos,
                            fragmentDataLen);
                        fragmentPacketPos += fragmentDataLen;
                        /* decapsulated and reassembled */
                        if (fragmentPacketPos == fragmentTotalLength)
                        {
                            // Rebuilds an ordinary control packet with the length field set to 0.
                            // This works because the recursive call takes its length from len, and
                            // that length covers the compression byte plus the whole payload.
                            fragmentPacket[0] = VpnTypeCtrl;
                            fragmentPacket[1] = fragmentSubtype;
                            fragmentPacket[2] = fragmentPacket[3] = 0;
                            fragmentPacket[4] = fragmentCompression;
                            HandleControlPacket(fragmentPacket,
                                (int)(CTRL_COMPRESSION_HDR_SIZE + CTRL_MSG_HDR_SIZE + fragmentTotalLength));
                            fragmentPacketPos = 0;
                            fragmentPacket = null;
                        }

                        break;
                    }
                case VpnSubTypeAppHealth: {
                        // Health reports only matter when there is another gateway to switch to.
                        if (Gateways.Count > 1)
                        {
                            // The payload is exactly 9 bytes: byte 4 is not read, and big-endian
                            // 32-bit totals follow at bytes 5 and 9 for all apps and for unhealthy
                            // apps.
                            if (datalen == 9)
                            {
                                _currentGateway.AppsTotal = GetUInt32(packet, 5);
                                _currentGateway.AppsUnhealthy = GetUInt32(packet, 9);
                                _currentGateway.AppsHealthTime = DateTime.Now;
                                Log($"[{_currentGateway.Id}] Got AppHealth {_currentGateway.AppsUnhealthy}/{_currentGateway.AppsTotal}");
                                if (!CheckAppHealth())
                                {
                                    return false;
                                }
                            }
                            else
                            {
                                Log("Bad apphealth message");
                            }
                        }
                        break;
                }
            }

            return true;
        }
        
        /// <summary>
        /// Returns false when the current gateway should be abandoned. First, reports older than
        /// 600 seconds are aged out to zero. Then any gateway without a failure in the last 120
        /// seconds that reports fewer unhealthy apps than the current one wins. For example, if the
        /// current gateway reports 2 unhealthy apps and another gateway has no report, so its count
        /// is 0, and has never failed, the result is false.
        /// </summary>
        public bool CheckAppHealth()
        {
            DateTime now = DateTime.Now;
            foreach (VpnGateway gw in Gateways)
            {
                // Note that we will never be DateTime.MinValue as the current gateway is in Gateways
                if (gw.AppsHealthTime > DateTime.MinValue) // Will be minvalue before first message is received
                {
                    // Sanitize
                    if (now.Subtract(gw.AppsHealthTime).TotalSeconds > 600)
                    {
                        Log($"[{gw.Id}] Reset AppHealth");
                        gw.AppsTotal = 0;
                        gw.AppsUnhealthy = 0;
                        gw.AppsHealthTime = DateTime.MinValue;
                    }
                }
            }
            
            foreach (VpnGateway gw in Gateways)
            {
                if (now.Subtract(gw.DeadAt).TotalSeconds > 120)
                {
                    if (gw.AppsUnhealthy < _currentGateway.AppsUnhealthy)
                    {
                        Log("Unhealthy gateway detected");
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Reads a big-endian unsigned 32-bit value. Bytes pos to pos+3 must exist.
        /// </summary>
        private UInt32 GetUInt32(byte[] x, Int32 pos) => (UInt32)x[pos] << 24 | (UInt32)x[pos + 1] << 16 | (UInt32)x[pos + 2] << 8 | x[pos + 3];

        /// <summary>
        /// Returns true, and takes the new list, when a held dynamic route disappeared or a route
        /// appeared that is in neither the old dynamic list nor the static Routes. Otherwise the
        /// old list is kept. For example, old [A] and new [A, B], where B is also a static route,
        /// means no restart, and the list stays [A].
        /// </summary>
        private bool UpdateDynamicRoutes(List<string> routes)
        {
            foreach (var route in _dynamicRoutes) // remove if dynamic route has been removed
            {
                if (!routes.Exists(x => x.Equals(route)))
                {
                    Log($"Route {route} was removed, need restart");
                    _dynamicRoutes = routes;
                    return true;
                }
            }

            // add route if it either is a completely new dynamic route, or we don't have it defined in site routes
            foreach (var route in routes)
            {
                if (!_dynamicRoutes.Exists(x => x.Equals(route)) && !Routes.Exists(x => x.Equals(route)))
                {
                    Log($"Route {route} was added, need restart");
                    _dynamicRoutes = routes;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Pumps packets from the tunnel to the device until the tunnel fails, a control packet
        /// asks to disconnect, the site is logged out, or another thread replaces _tunnelCtx.
        /// </summary>
        private void RunPacketLoop()
        {
            // Sized for the largest control packet: a 4-byte header plus a 65535-byte body.
            byte[] tunnelBuffer = new byte[MAX_PACKET_SIZE];

            Log("RunPacketLoop");

            var dbgTunnelCtx = _tunnelCtx;
            while (dbgTunnelCtx == _tunnelCtx)
            {
                if (!_keepConnecting)
                {
                    break;
                }
                
                var rc = OpenSslWrapper.shim_read_packet(_tunnelCtx, tunnelBuffer, tunnelBuffer.Length, 1);
                
                // A return of -2 is not treated as a read error. It only triggers an app-health
                // check, and the loop keeps reading unless that check asks to switch gateways.
                if (rc == -2)
                {
                    if (CheckAppHealth())
                    {
                        continue;
                    }
                    break;
                }
                if (rc < 0)
                {
                    Log("Read, failed");
                    break;
                }

                // Control packets are handled in place and never reach the device.
                if (tunnelBuffer[0] == VpnTypeCtrl)
                {
                    if (!HandleControlPacket(tunnelBuffer, rc))
                    {
                        break;
                    }

                    continue;
                }

                if (!this._vpn.WritePacket(tunnelBuffer, rc))
                {
                    Log("WritePacket failed");
                    break;
                }
            }

            Log("RunPacketLoop end");
            // The tunnel is closed only if the handle is still the one this loop started with, so
            // a tunnel opened by a newer connection is left alone.
            if (dbgTunnelCtx == _tunnelCtx)
            {
                CloseTunnel();
            }
        }

        /// <summary>
        /// Tears down the current tunnel. The handle is cleared before disconnecting, so loops
        /// holding a snapshot stop. Pass sendStatus false to skip the Down report to the device.
        /// </summary>
        public void CloseTunnel(Boolean sendStatus = true)
        {
            Log("CloseTunnel");
            var oldTunnelCtx = _tunnelCtx;
            this._tunnelCtx = IntPtr.Zero;
            // With this cleared, the next RunConnection does not log out or close again.
            this._connectionThread = null;
            if (sendStatus)
            {
                _vpn.SetSiteStatus(Name, null, null, null, VpnSiteStatus.Down, SslErrorCode.NO_ERROR, 0);
            }

            // Outbound packets are dropped again until the next tunnel's RULES message arrives.
            this._tunnelRulesReady = false;

            OpenSslWrapper.shim_disconnect(oldTunnelCtx);
        }

        /// <summary>
        /// Returns the longest IPv4 prefix in routes that covers the address at offset, or -1 if
        /// none does. Routes containing ':' are IPv6 and are skipped. Every route must have the
        /// form address/prefix; a string without '/' throws.
        /// </summary>
        private int MatchesRouteIP4(byte[] address, int addressCidr, int offset, List<string> routes)
        {
            int bestPrefix = -1;
            foreach (string route in routes)
            {
                // itterate IPv4 routes
                if (route.IndexOf(':') != -1)
                    continue;

                string[] x = route.Split('/');
                int cidr = Int32.Parse(x[1]);
                if (cidr > addressCidr)
                    continue;

                // A prefix of 0 is handled separately because C# masks int shift counts to 5 bits,
                // so -1 << 32 would stay all ones instead of 0. For a prefix of 24, the mask is
                // 0xFFFFFF00 before byte-order conversion.
                uint netmask = (uint)((cidr == 0) ? 0 : -1 << (32 - cidr));
                netmask = (uint)IPAddress.HostToNetworkOrder((int)netmask);

                // The mask is converted to network order so its bytes line up with the address
                // bytes. Both the route and the packet address are then read with the same machine
                // byte order, so the comparison works on either endianness.
                uint rip = BitConverter.ToUInt32(IPAddress.Parse(x[0]).GetAddressBytes(), 0);

                /* check if our destination matches the route */
                if ((BitConverter.ToUInt32(address, offset) & netmask) != (rip & netmask))
                    continue;

                if (bestPrefix < cidr)
                    bestPrefix = cidr;
            }

            return bestPrefix;
        }

        /// <summary>
        /// IPv6 counterpart of MatchesRouteIP4: returns the longest matching prefix, or -1 if none.
        /// It skips routes without ':'.
        /// </summary>
        private int MatchesRouteIP6(byte[] address, int addressCidr, int offset, List<string> routes)
        {
            int bestPrefix = -1;
            foreach (string route in routes)
            {
                // itterate IPv6 routes
                if (route.IndexOf(':') == -1)
                    continue;

                string[] x = route.Split('/');
                int cidr = Int32.Parse(x[1]);
                if (cidr > addressCidr)
                    continue;

                // Builds a 16-byte mask: full 0xff bytes for prefix/8, then a partial byte. For a
                // prefix of 20, that is two 0xff bytes, then 0xff << 4 truncated to 0xf0.
                byte[] bytes = new byte[16];
                int pos;
                for (pos = 0; pos < cidr / 8; pos++)
                    bytes[pos] = 0xff;
                int rem = cidr - pos * 8;
                if (rem > 0)
                {
                    bytes[pos] = 0xff;
                    bytes[pos] <<= (8 - rem);
                }

                byte[] addr = IPAddress.Parse(x[0]).GetAddressBytes();

                Boolean match = true;
                // Mask, route address and destination are all read as 64-bit values in the same
                // byte order, so two comparisons cover all 16 bytes.
                for (int i = 0; i < 2; i++)
                {
                    ulong bytemask = BitConverter.ToUInt64(bytes, 8 * i);
                    ulong rip = BitConverter.ToUInt64(addr, 8 * i);

                    /* check if our destination matches the route. We need to do 2 64 bits comparsions */
                    if ((BitConverter.ToUInt64(address, offset + (8 * i)) & bytemask) != (rip & bytemask))
                    {
                        match = false;
                        break;
                    }
                }

                if (match == false)
                    continue;

                if (bestPrefix < cidr)
                    bestPrefix = cidr;
            }

            return bestPrefix;
        }

        /*
         * This basically does ip route lookup
         */
        public int GetMostSpecificRoute(byte[] pkt, int len)
        {
            int best;
            // A version nibble of 4 means IPv4, with the destination address at byte 16. Anything
            // else is read as IPv6, with the destination at byte 24. Returns the best prefix from
            // static and dynamic routes, or -1 if neither matches.
            if ((pkt[0] & 0xf0) == 0x40) /* IPv4 packet? */
            {
                best = Math.Max(MatchesRouteIP4(pkt, 32, 16, Routes), MatchesRouteIP4(pkt, 32, 16, DynamicRoutes));
            }
            else
            {
                best = Math.Max(MatchesRouteIP6(pkt, 128, 24, Routes), MatchesRouteIP6(pkt, 128, 24, DynamicRoutes));
            }

            return best;
        }

        /// <summary>
        /// Silently drops packets until the gateway has reported its rules in place.
        /// </summary>
        public void WritePacket(byte[] pkt, int len)
        {
            if (this._tunnelRulesReady)
            {
                OpenSslWrapper.shim_write(this._tunnelCtx, pkt, len, 0);
            }
        }

        /// <summary>
        /// Compares configuration fields other than ExcludedRoutes. List&lt;T&gt; does not override
        /// Equals, so Routes and Gateways match only when they are the same list instances.
        /// </summary>
        protected bool Equals(VpnSite other)
        {
            return string.Equals(Name, other.Name) && string.Equals(Ip4, other.Ip4) &&
                   string.Equals(Ip6, other.Ip6) && Equals(Routes, other.Routes) &&
                   Equals(Gateways, other.Gateways) && 
                   Equals(SpaConfigWithMode, other.SpaConfigWithMode) &&
                   EntitlementBasedRouting == other.EntitlementBasedRouting;
        }
        
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != this.GetType()) return false;
            return Equals((VpnSite) obj);
        }

        /// <summary>
        /// Hashes the same fields as Equals, using list reference hashes. unchecked lets the 397
        /// multiply wrap on overflow instead of throwing.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = Name != null ? Name.GetHashCode() : 0;
                hashCode = (hashCode * 397) ^ (Ip4 != null ? Ip4.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (Ip6 != null ? Ip6.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (Routes != null ? Routes.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (Gateways != null ? Gateways.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (SpaConfigWithMode != null ? SpaConfigWithMode.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ EntitlementBasedRouting.GetHashCode();
                return hashCode;
            }
        }

        /// <summary>
        /// Sends one JSON-RPC message as a control packet and returns true only if every byte was
        /// written. With cache true, login tokens in the message are recorded first.
        /// </summary>
        public bool SendTo(string msg, Boolean cache = true)
        {
            if (cache)
            {
                UpdateCachedTokens(msg);
            }

            var msgBytes = Encoding.ASCII.GetBytes(msg);
            int msgLen = msgBytes.Length;
            // The layout is a 4-byte header, one compression byte, then the ASCII body. The
            // uncompressed body is copied in before compression is tried.
            byte[] tunnelBuffer = new byte[4 + CTRL_COMPRESSION_HDR_SIZE + msgLen];

            tunnelBuffer[0] = 250; // VpnTypeCtrl
            tunnelBuffer[1] = 7; // VpnSubTypeJsonRpc
            tunnelBuffer[4] = 0; // Compression
            Buffer.BlockCopy(msgBytes, 0, tunnelBuffer, 4 + CTRL_COMPRESSION_HDR_SIZE, msgLen);

            // Compression is tried only for bodies over 100 bytes, packing into the same region
            // with the original size as the limit. When shim_pack returns 0 or less, the
            // compression byte stays 0 and the copied body is sent as is.
            if (msgLen > 100)
            {
                int compressedLen = OpenSslWrapper.shim_pack(ZlibCompression, msgBytes, msgLen,
                    tunnelBuffer, 4 + CTRL_COMPRESSION_HDR_SIZE, msgLen);
                if (compressedLen > 0)
                {
                    msgLen = compressedLen;
                    tunnelBuffer[4] = ZlibCompression;
                }
            }

            // +1 for compression
            msgLen += CTRL_COMPRESSION_HDR_SIZE;
            bool ok = false;
            // Over DTLS, a message must fit one 16384-byte record; larger messages are refused
            // without sending.
            if (msgLen + CTRL_MSG_HDR_SIZE > TLS_RECORD_SIZE && this._currentGateway.Protocol.Equals("dtls"))
            {
                Log(String.Format("Packet size too large for DTLS: {0}", msgLen + CTRL_MSG_HDR_SIZE));
                return false;
            }

            // A body plus compression byte longer than 65535 does not fit the 16-bit length field,
            // so it is sent as fragments.
            if (msgLen > 65535)
            {
                // need to fragment
                ok = true;
                int pos = 0;
                // The compression byte is not part of the fragmented data. Fragments are cut from
                // the body that starts after it.
                msgLen -= CTRL_COMPRESSION_HDR_SIZE;
                byte[] fragBuf = new byte[MAX_PACKET_SIZE];
                while (pos < msgLen)
                {
                    fragBuf[0] = 0xfa; // VpnTypeCtrl 
                    fragBuf[1] = 0x08; // VpnSubTypeFragment 
                    int fragLen = msgLen - pos;
                    if (fragLen > MAX_FRAGMENT_DATA_LEN)
                        fragLen = MAX_FRAGMENT_DATA_LEN;

                    // The length field covers the 6-byte fragment header plus this fragment's
                    // data.
                    fragBuf[2] = (byte)((fragLen + CTRL_FRAGMENT_HDR_SIZE) / 256);
                    fragBuf[3] = (byte)((fragLen + CTRL_FRAGMENT_HDR_SIZE) % 256);
                    fragBuf[4] = 7; // VpnSubTypeJsonRpc 
                    fragBuf[5] = 2; // ZLIB 
                    // Bytes still to come after this fragment. A 150000-byte body goes out as
                    // 65529, 65529 and 18942 bytes, carrying 84471, 18942 and 0.
                    Int32 rem = msgLen - pos - fragLen;
                    fragBuf[6] = (byte)((rem >> 24) & 0xff);
                    fragBuf[7] = (byte)((rem >> 16) & 0xff);
                    fragBuf[8] = (byte)((rem >> 8) & 0xff);
                    fragBuf[9] = (byte)((rem >> 0) & 0xff);

                    Array.Copy(tunnelBuffer, CTRL_COMPRESSION_HDR_SIZE + CTRL_MSG_HDR_SIZE + pos, fragBuf,
                        CTRL_FRAGMENT_HDR_SIZE + CTRL_MSG_HDR_SIZE,
                        fragLen);
                    // Without a tunnel the write counts as failed. After a failed or short write,
                    // sending stops, and fragments already written are not retracted.
                    int rc = (_tunnelCtx != IntPtr.Zero)
                        ? OpenSslWrapper.shim_write(_tunnelCtx, fragBuf,
                            CTRL_FRAGMENT_HDR_SIZE + CTRL_MSG_HDR_SIZE + fragLen, 0)
                        : -1;
                    if (rc == (CTRL_FRAGMENT_HDR_SIZE + CTRL_MSG_HDR_SIZE + fragLen))
                    {
                        pos += fragLen;
                    }
                    else
                    {
                        ok = false;
                        break;
                    }
                }
            }
            else
            {
                // The length counts the compression byte. A 50-byte uncompressed message gives 51
                // (0x00 0x33) and a 55-byte write.
                tunnelBuffer[2] = (byte)(msgLen / 256);
                tunnelBuffer[3] = (byte)(msgLen % 256);

                int rc = (_tunnelCtx != IntPtr.Zero)
                    ? OpenSslWrapper.shim_write(_tunnelCtx, tunnelBuffer, 4 + msgLen, 0)
                    : -1;
                ok = (rc == 4 + msgLen);
            }

            return ok;
        }
    }
}
