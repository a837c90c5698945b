/*
 * Manages one site's control tunnel to one of several gateways: it picks a gateway by weight and
 * app health, opens the native tunnel, and resends the cached login tokens. It then handles the
 * control messages that arrive over that tunnel. Each control packet has a 4-byte header: type,
 * subtype and a big-endian 16-bit payload length. JSON-RPC text goes in both directions. Routes
 * pushed by the gateway become dynamic site routes through the owning ProxyVpnDevice, and
 * app-health reports can trigger a reconnect to a healthier gateway. Payloads too long for the
 * 16-bit length field are split into FRAGMENT packets and reassembled on receipt.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Text;

using Shared.Debug;
using Shared.Openssl;
using Shared.Utility;
using Shared.Utility.Url;
using Shared.Vpn;

using Shared.Client.Spa;

namespace Shared.Proxy
{
    /// <summary>
    /// Serializable snapshot of a site; the constructor copies its configuration from a VpnSite,
    /// while the tunnel, token and fragment fields are runtime-only and carry no DataMember.
    /// </summary>
    [DataContract]
    public class VpnProxySite
    {
        [DataMember]
        public String Name { get; }

        [DataMember(EmitDefaultValue = false)]
        public String Ip4 { get; }

        [DataMember(EmitDefaultValue = false)]
        public String Ip6 { get; }

        [DataMember]
        public List<String> Routes { get; }

        [DataMember]
        public List<VpnGateway> Gateways { get; }

        /// <summary>
        /// Gateway and endpoint chosen by the last Connect; _currentHost is empty when the
        /// gateway's Hostname was already an IP literal.
        /// </summary>
        private VpnGateway _currentVpnGateway;
        private String _currentHost;
        private String _currentIP;

        [DataMember]
        public List<String> ExcludedRoutes { get; }

        [DataMember]
        public SpaConfigWithMode SpaConfigWithMode { get; }

        [DataMember]
        public bool EntitlementBasedRouting { get; }

        /// <summary>
        /// Routes learned from the last ROUTES message, excluding any that also appear in the
        /// static Routes list; replaced as a whole by UpdateDynamicRoutes.
        /// </summary>
        private List<String> _dynamicRoutes = new List<String>();
        public List<String> DynamicRoutes { get { return _dynamicRoutes; } }

        /// <summary>
        /// Stays -1 until something outside this class assigns it; passed as the site key to
        /// AddSiteRoute and RemoveSiteRoute.
        /// </summary>
        [DataMember]
        public Int64 ProxySiteId { get; set; }

        /// <summary>
        /// Set when a RULES message arrives and cleared by CloseTunnel.
        /// </summary>
        private bool _tunnelRulesReady;

        /// <summary>
        /// Native protocol version read after a successful connect and reported with each Connected
        /// or Up status.
        /// </summary>
        private int _protocolVersion;

        /// <summary>
        /// Native tunnel handle; IntPtr.Zero means no tunnel, and SendTo then treats every write as
        /// failed.
        /// </summary>
        private IntPtr _tunnelCtx = IntPtr.Zero;
        public IntPtr TunnelContext { get { return _tunnelCtx; } }

        private ProxyVpnDevice _vpn;

        /// <summary>
        /// Reassembly state for incoming FRAGMENT packets; fragmentPacketPos == 0 marks that no
        /// reassembly is in progress, and every error path resets it along with the buffer.
        /// </summary>
        private byte[] fragmentPacket;
        private uint fragmentPacketPos;
        private uint fragmentTotalLength;
        private byte fragmentSubtype;
        private byte fragmentCompression;

        /// <summary>
        /// Last tokens seen in an outgoing login or update-tokens call, replayed after each
        /// reconnect so the new tunnel is logged in again.
        /// </summary>
        private String _entitlementToken;
        private String _claimsToken;
        private String _untrustedClaimsToken;
        private int _tokenVersion;

        /// <summary>
        /// A fragment header is 6 bytes: embedded subtype, embedded compression, and a 4-byte
        /// big-endian count of bytes still to come after this chunk.
        /// </summary>
        private const int CTRL_MSG_HDR_SIZE = 4;
        private const int CTRL_COMPRESSION_HDR_SIZE = 1;
        private const int CTRL_FRAGMENT_HDR_SIZE = 6;
        private const int TLS_RECORD_SIZE = 0x4000;
        /// <summary>
        /// 65535 - 6 = 65529, so a chunk plus its 6-byte fragment header still fits the 16-bit
        /// length field.
        /// </summary>
        private const int MAX_FRAGMENT_DATA_LEN = 0xffff - CTRL_FRAGMENT_HDR_SIZE;
        /// <summary>
        /// 4 + 6 + 65529 = 65539 bytes, the largest single FRAGMENT packet SendTo builds.
        /// </summary>
        private const int MAX_PACKET_SIZE = CTRL_MSG_HDR_SIZE + CTRL_FRAGMENT_HDR_SIZE + MAX_FRAGMENT_DATA_LEN;

        /// <summary>
        /// Value of byte 0 in every control packet this class builds; byte 1 holds one of the
        /// subtypes below.
        /// </summary>
        private const byte VpnTypeCtrl = 0xfa;
        private const byte VpnSubTypeReady = 0x0;
        private const byte VpnSubTypeStatistics = 0x1;
        private const byte VpnSubTypePing = 0x2;
        private const byte VpnSubTypePong = 0x3;
        private const byte VpnSubTypeRulesInPlace = 0x4;
        private const byte VpnSubTypeRoutes = 0x5;
        private const byte VpnSubTypeIpStates = 0x6;
        private const byte VpnSubTypeJsonRpc = 0x7;
        private const byte VpnSubTypeFragment = 0x8;
        private const byte VpnSubTypeAppHealth = 0x9;
        private const byte Uncompressed = 0;
        private const byte ZlibCompression = 2;
        private const byte IpRouteInet4 = 4;
        private const byte IpRouteInet6 = 6;

        /// <summary>
        /// Holds the device reference for status reports, route updates and reconnect requests; the
        /// tunnel stays closed until Connect is called.
        /// </summary>
        public VpnProxySite(VpnSite site, ProxyVpnDevice vpn)
        {
            Name = site.Name;
            Ip4 = site.Ip4;
            Ip6 = site.Ip6;
            Routes = site.Routes;
            Gateways = site.Gateways;
            ExcludedRoutes = site.ExcludedRoutes;
            SpaConfigWithMode = site.SpaConfigWithMode;
            EntitlementBasedRouting = site.EntitlementBasedRouting;
            _tunnelRulesReady = false;
            ProxySiteId = -1;
            _vpn = vpn;
        }

        /// <summary>
        /// Returns an IP literal unchanged; otherwise it resolves the name and returns one of its
        /// addresses, chosen at random. It returns an empty string after a socket or IO failure.
        /// </summary>
        String Lookup(String host)
        {
            IPAddress addr;
            // A literal address needs no DNS, and Connect relies on the identical string coming
            // back to tell that no hostname was involved.
            if (IPAddress.TryParse(host, out addr))
            {
                return host;
            }

            try
            {
                IPHostEntry ipHostInfo;

                DNSLookup.Resolve(host, 10, out ipHostInfo);
                Random rnd = new Random();
                // Picking a random entry spreads connections over every address the name resolves
                // to.
                return ipHostInfo.AddressList[rnd.Next(0, ipHostInfo.AddressList.Length)].ToString();
            }
            catch (SocketException e)
            {
                OpenSslWrapper.shim_log_device("lookup of " + host + " failed: " + e.Message);
                return "";
            }
            catch (AggregateException ae)
            {
                // Handle marks socket failures as handled; if any other inner exception remains,
                // Handle throws a new AggregateException holding those, so only pure socket
                // failures reach the empty return.
                ae.Handle(e =>
                {
                    if (e is SocketException)
                    {
                        OpenSslWrapper.shim_log_device("lookup of " + host + " failed: " + e.Message);
                        return true;
                    }
                    return false;
                });
                return "";
            }
            catch (IOException e)
            {
                OpenSslWrapper.shim_log_device("lookup of " + host + " failed: " + e.Message);
                return "";
            }
        }

        /// <summary>
        /// Parses an outgoing JSON-RPC message and keeps its tokens. A token absent from params
        /// leaves the cached value as it was. Any parse or binding failure is logged and ignored,
        /// so a malformed message never stops the send.
        /// </summary>
        void UpdateCachedTokens(String msg)
        {
            try
            {
                dynamic d = JsonConvert.DeserializeObject(msg);
                string method = d.method;
                Log.Debug($"UpdateCachedTokens: method: {method}");
                // Only these two methods carry tokens; all other calls leave the cache untouched.
                if (method != "login" && method != "update-tokens")
                    return;
                dynamic p = d.@params;
                _entitlementToken = p.entitlementToken ?? _entitlementToken;
                _claimsToken = p.claimsToken ?? _claimsToken;
                _untrustedClaimsToken = p.untrustedClaimsToken ?? _untrustedClaimsToken;
                // Version is optional; when absent, the previous version stays in place.
                if (p.version != null) {
                  _tokenVersion = p.version;
                }
                Log.Debug($"UpdateCachedTokens: updated");
            }
            catch (Exception e)
            {
                Log.Debug("UpdateCachedTokens, got exception: " + e);
            }
        }

        /// <summary>
        /// Rebuilds a login call from whatever tokens are cached and sends nothing when none are.
        /// The send goes with cache false, so this replayed message is not parsed back into the
        /// cache.
        /// </summary>
        void ResendCachedTokens()
        {
            Log.Debug("ResendCachedTokens");
            JObject p = new JObject();
            if (_entitlementToken != null)
                p.Add("entitlementToken", _entitlementToken);
            if (_claimsToken != null)
                p.Add("claimsToken", _claimsToken);
            if (_untrustedClaimsToken != null)
                p.Add("untrustedClaimsToken", _untrustedClaimsToken);
            if (p.Count > 0)
            {
                // A zero version means none was ever received, so the field is left out.
                if (_tokenVersion > 0)
                  p.Add("version", _tokenVersion);

                JObject o = new JObject();
                o.Add("jsonrpc", "2.0");
                o.Add("method", "login");
                o.Add("params", p);
                // Fixed request id, the same on every replayed login.
                o.Add("id", 13377331);
                SendTo(o.ToString(), false);
            }
        }

        /// <summary>
        /// Called on logout so a later Connect does not replay the old session's tokens.
        /// </summary>
        void ResetCachedTokens()
        {
            _entitlementToken = null;
            _claimsToken = null;
            _untrustedClaimsToken = null;
            _tokenVersion = 0;
        }

        /// <summary>
        /// Weighted random choice among gateways that have not failed in the last 30 seconds and
        /// report the fewest unhealthy apps. Gateways.Min throws on an empty list, so at least one
        /// gateway must be configured.
        /// </summary>
        VpnGateway PickGateway()
        {
            // Only gateways matching this lowest unhealthy count are eligible; for example, with
            // counts 0, 2 and 0, only the first and third can be chosen.
            var minHealth = Gateways.Min(gw => gw.AppsUnhealthy);

            int totweight = 0;
            var now = DateTime.Now;

            // DeadAt of DateTime.MinValue, meaning never failed, is far more than 30 seconds ago,
            // so such gateways always pass the dead check.
            foreach (var gw in Gateways)
            {
                // Skip dead and non-optimal ones
                if (now.Subtract(gw.DeadAt).TotalSeconds < 30.0
                    || gw.AppsUnhealthy > minHealth)
                    continue;

                totweight += gw.Weight;
            }

            if (totweight > 0)
            {
                var rnd = new Random();
                // Walking the same filter again and summing weights until the sum passes mark
                // gives each gateway a chance proportional to its weight. For example, with
                // weights 3 and 1, marks 0 to 2 pick the first and mark 3 picks the second.
                uint mark = (uint)rnd.Next(0, totweight);
                totweight = 0;

                foreach (var gw in Gateways)
                {
                    // Skip dead and non-optimal ones
                    if (now.Subtract(gw.DeadAt).TotalSeconds < 30.0
                        || gw.AppsUnhealthy > minHealth)
                        continue;

                    totweight += gw.Weight;
                    if (totweight > mark)
                        return gw;
                }
            }

            // All dead or weight zero, pick the one that expired last
            VpnGateway dying = null;

            // All healthy, Pick the one that expired last
            if (minHealth == 0)
                dying = Gateways.Aggregate(
                    default(VpnGateway),
                    (best,next) => (best == null || best.DeadAt > next.DeadAt) ? next : best,
                    best => best);
            else
            // Pick the most healthy of the gateways that
            // have expired last (or not failed at all)
                dying = Gateways.Aggregate(
                    default(VpnGateway),
                    (best,next) => (best == null || best.AppsUnhealthy > next.AppsUnhealthy) ? next : best,
                    best => best);

            // Reached when no eligible gateway has positive weight. With minHealth 0 the result is
            // the gateway with the earliest DeadAt; otherwise it is the first with the lowest
            // AppsUnhealthy, ignoring DeadAt.
            return dying;
        }

        /// <summary>
        /// Picks a gateway, opens the native tunnel with a 30 second timeout, and reports the
        /// outcome to the device. It returns the native error code, which the caller checks for
        /// NO_ERROR.
        /// </summary>
        public SslErrorCode Connect(String p12, String ca)
        {
            _currentVpnGateway = PickGateway();
            // Health figures are cleared before connecting, so the new gateway starts out counted
            // as fully healthy until it sends an APPHEALTH message.
            _currentVpnGateway.AppsTotal = 0;
            _currentVpnGateway.AppsUnhealthy = 0;
            _currentVpnGateway.AppsHealthTime = DateTime.MinValue;
            _currentVpnGateway.DeadAt = DateTime.MinValue;

            _currentIP = Lookup(_currentVpnGateway.Hostname);
            // When the lookup returned the hostname unchanged, the hostname was a literal address
            // and no separate host name is passed; after a failed lookup the IP is empty and only
            // the host name is passed.
            _currentHost = (_currentIP != _currentVpnGateway.Hostname ? _currentVpnGateway.Hostname : "");

            Log.Info(string.Format("Connecting to Site '{0}' using {1}:{2} ({3}) with {4}.",
                                   Name, _currentHost, _currentVpnGateway.Port, _currentIP, _currentVpnGateway.Protocol));

            OpenSslError ssl_error;
            _tunnelCtx = OpenSslWrapper.shim_connect(
                _currentHost,
                _currentIP,
                _currentVpnGateway.Port,
                30,
                true /* allow_dtls */,
                _currentVpnGateway.Protocol.Equals("dtls"),
                p12,
                ca,
                this.SpaConfigWithMode?.Mode.ToLower(),
                this.SpaConfigWithMode?.Name,
                this.SpaConfigWithMode?.Key,
                Utility.Version.ApplicationVersion.Current().Version,
                out ssl_error);

            if (_tunnelCtx == IntPtr.Zero)
            {
                // Marking the gateway dead keeps PickGateway away from it for the next 30 seconds.
                _currentVpnGateway.DeadAt = DateTime.Now;
                _vpn.SetSiteStatus(Name, null, null, null, VpnSiteStatus.Down, ssl_error.error_code, 0);
                Log.Info(string.Format("Connection to {0} ({1}) failed with {2}.",
                         _currentHost, _currentIP, ssl_error.error_code));
            }
            else
            {
                _protocolVersion = OpenSslWrapper.shim_get_protocol_version(_tunnelCtx);
                // The new tunnel starts without a session, so the cached tokens are replayed
                // before the site is reported Connected.
                ResendCachedTokens();
                _vpn.SetSiteStatus(Name, _currentVpnGateway.Id, _currentHost, _currentIP, VpnSiteStatus.Connected, SslErrorCode.NO_ERROR, _protocolVersion);
                Log.Info("Connection opened with " + _currentHost + " (" + _currentIP + ")");
            }
            return ssl_error.error_code;
        }

        /// <summary>
        /// Clears the cached tokens but does not close the tunnel; callers close it separately with
        /// CloseTunnel.
        /// </summary>
        public void Logout()
        {
            if (_tunnelCtx != IntPtr.Zero)
            {
                Log.Info("Loging out from Site '" + Name + "'");
            }
            ResetCachedTokens();
        }

        /// <summary>
        /// Safe to call repeatedly: status and the rules flag are reset even without an open
        /// tunnel, and the native disconnect runs at most once per handle.
        /// </summary>
        public void CloseTunnel(bool sendStatus = true)
        {
            // Callers pass false when they are about to report a different status themselves.
            if (sendStatus)
                _vpn.SetSiteStatus(Name, null, null, null, VpnSiteStatus.Down, SslErrorCode.NO_ERROR, 0);
            _tunnelRulesReady = false;
            if (_tunnelCtx == IntPtr.Zero)
            {
                return;
            }
            Log.Info("Closing VpnTunnel from Site '" + Name + "'");
            // The field is cleared before disconnecting, so SendTo sees no tunnel while the native
            // handle is being torn down.
            IntPtr t = _tunnelCtx;
            _tunnelCtx = IntPtr.Zero;
            OpenSslWrapper.shim_disconnect(t);
        }

        static bool IsIP4Routeable(byte[] addr)
        {
            return (addr[0] != 0 && // "This" Network
                    addr[0] != 127 && // Loopback
                    !(addr[0] == 255 && addr[1] == 255 && addr[2] == 255 && addr[3] == 255) && // Broadcast
                    (addr[0] & 0xf0) != 0xe0 && // Multicast
                    !(addr[0] == 169 && addr[1] == 254)); // Link local
        }

        /// <summary>
        /// Expects 16 bytes. Rejects ff00::/8, fe80::/10, 2001::/32 (Teredo), 2002::/16 (6to4), ::
        /// and ::1.
        /// </summary>
        static bool IsIP6Routeable(byte[] addr)
        { // Incomplete list of non-routable addresss
            // Multicast
            if (addr[0] == 0xff ||
                    // Link local
                    (addr[0] == 0xfe && (addr[1] & 0xc0) == 0x80) ||
                    (addr[0] == 0x20 && (addr[1] == 0x02 || (addr[1] == 0x01 && addr[2] == 0 && addr[3] == 0))))
                return false;

            // Counts leading zero bytes: all 16 zero gives the unspecified address ::, and 15
            // zeros followed by 1 gives ::1.
            int i;
            for (i = 0; i < 16; i++)
            {
                if (addr[i] != 0)
                    break;
            }
            // All zeroes
            if (i == 16 || // Loopback
                    (i == 15 && addr[15] == 1))
                return false;

            return true;
        }

        /// <summary>
        /// Dispatches one control packet on its subtype byte; the payload starts at offset 4.
        /// Direct callers pass checkHeader true so the 16-bit length field is checked against len.
        /// The FRAGMENT case calls back in with checkHeader false, because a reassembled payload
        /// can be longer than that field can hold.
        /// </summary>
        public void HandleControlPacket(byte[] packet, int len, bool checkHeader = false)
        {
            if (len < CTRL_MSG_HDR_SIZE)
                return;

            int plen;
            // For example, len 20 with header bytes 00 10 gives plen 16, and 4 + 16 == 20, so the
            // packet is accepted.
            if (checkHeader)
            {
                plen = packet[2] * 256 + packet[3];
                if (CTRL_MSG_HDR_SIZE + plen != len)
                {
                    Log.Info("Invalid control packet.");
                    return;
                }
            }
            else
                plen = len - CTRL_MSG_HDR_SIZE;

            byte subtype = packet[1];
            switch (subtype)
            {
                case VpnSubTypeReady:
                    {
                        // Client is supposed to send READY in response
                        // Server will do SPA meanwhile
                        // Server is supposed to send READY in response
                        // Client is supposed to reply with ROUTES
                        Log.Debug("READY");
                        // Moves the site from Connected to Up with the gateway that was picked in
                        // Connect.
                        _vpn.SetSiteStatus(Name, _currentVpnGateway.Id, _currentHost, _currentIP, VpnSiteStatus.Up, SslErrorCode.NO_ERROR, _protocolVersion);
                        break;
                    }
                case VpnSubTypeStatistics:
                    // Not used
                    break;
                case VpnSubTypePing:
                    {
                        // Client is supposed to reply with PONG back
                        Log.Debug("PING");
                        // The ping buffer is reused as is, so the PONG echoes the same payload and
                        // length back.
                        packet[1] = VpnSubTypePong;
                        OpenSslWrapper.shim_write(_tunnelCtx, packet, len);
                        Log.Debug("sent PONG back");
                        break;
                    }
                case VpnSubTypePong:
                    {
                        // Not used by the client
                        Log.Debug("PONG");
                        break;
                    }
                case VpnSubTypeRulesInPlace:
                    {
                        // Responder message
                        Log.Debug("RULES");
                        // SPA is ready
                        if (!_tunnelRulesReady)
                        {
                            _tunnelRulesReady = true;
                        }
                        break;
                    }
                case VpnSubTypeRoutes:
                    {
                        Log.Debug("ROUTES");
                        // Route pushes are ignored unless entitlement-based routing is enabled for
                        // the site.
                        if (!EntitlementBasedRouting)
                            break;
                        // payload byte 0 selects the compression, and route data starts right
                        // after it at offset 5.
                        byte compression = plen > 0 ? packet[4] : (byte)0;
                        Log.Debug("Compression: " + compression);
                        int position = 5;
                        int length = plen > 0 ? plen - 1 : 0;
                        byte[] p = packet;
                        if (compression == Uncompressed)
                        {
                            // No Compression
                        }
                        else if (compression == ZlibCompression)
                        {
                            Log.Debug("got compressed routes");
                            // The inflate buffer allows 64 times the compressed size; a negative
                            // result from shim_unpack leaves the dynamic routes unchanged.
                            byte[] oute = new byte[length * 64];
                            int cres = OpenSslWrapper.shim_unpack(compression, p, position, length, oute, oute.Length);
                            if (cres < 0)
                            {
                                Log.Debug("Failed to unpack routes");
                                break;
                            }
                            p = oute;
                            position = 0;
                            length = cres;
                        }
                        else
                        {
                            Log.Debug("Unsupported compression type");
                            break;
                        }

                        List<string> routes = new List<string>();
                        int till = position + length;
                        while (position < till)
                        {
                            if (position + 2 > till)
                            {
                                Log.Debug($"Short route data in ROUTES message, {position}/{till}");
                                break;
                            }
                            byte af = p[position++];
                            int pref = p[position++];
                            string newroute = null;
                            // A prefix above 32 (or 128 for IPv6) fails this test and falls to the
                            // illegal-family branch, which stops parsing.
                            if (af == IpRouteInet4 && pref <= 32)
                            {
                                if (position + 4 > till)
                                {
                                    Log.Debug($"Short IPv4 route data in ROUTES message, {position}/{till}");
                                    break;
                                }
                                byte[] addr = new byte[4];
                                Array.Copy(p, position, addr, 0, 4);
                                // Entries with prefix 0, with a non-routable address, or for an
                                // address family the site has no address for are consumed but not
                                // kept.
                                if (Ip4 != null && pref > 0 && IsIP4Routeable(addr))
                                    newroute = (new IPAddress(addr)) + "/" + pref;
                                position += 4;
                            }
                            else if (af == IpRouteInet6 && pref <= 128)
                            {
                                if (position + 16 > till)
                                {
                                    Log.Debug($"Short IPv6 route data in ROUTES message, {position}/{till}");
                                    break;
                                }
                                byte[] addr = new byte[16];
                                Array.Copy(p, position, addr, 0, 16);
                                if (Ip6 != null && pref > 0 && IsIP6Routeable(addr))
                                    newroute = (new IPAddress(addr)) + "/" + pref;
                                position += 16;
                            }
                            else
                            {
                                // Parsing stops here, but the routes already collected are still
                                // applied below, just as after a short entry.
                                Log.Debug("Got illegal address family");
                                break;
                            }
                            // Duplicate entries within one message are kept once.
                            if (newroute != null && !routes.Exists(x => x.Equals(newroute)))
                            {
                                routes.Add(newroute);
                                Log.Debug("Got dynamic route: " + newroute);
                            }
                        }

                        // Applied even when the list is empty, so an empty ROUTES payload
                        // withdraws every dynamic route.
                        UpdateDynamicRoutes(routes);

                        break;
                    }
                case VpnSubTypeIpStates:
                    {
                        // Not used
                        break;
                    }
                case VpnSubTypeJsonRpc:
                    {
                        Log.Debug("JSONRPC");
                        // At least the compression byte and one byte of text are required.
                        if (plen < 2)
                        {
                            Log.Debug("Empty JSONRPC Packet.");
                            break;
                        }
                        byte compression = packet[4];
                        Log.Debug("Compression: " + compression);
                        int position = 5;
                        int length = plen - 1;
                        byte[] p = packet;
                        if (compression == Uncompressed)
                        {
                            // No Compression
                        }
                        else if (compression == ZlibCompression)
                        {
                            Log.Debug("got compressed sendto");
                            byte[] oute = new byte[length * 64];
                            int cres = OpenSslWrapper.shim_unpack(compression, p, position, length, oute, oute.Length);
                            if (cres < 0)
                            {
                                Log.Debug("Failed to unpack sendto");
                                break;
                            }
                            p = oute;
                            position = 0;
                            length = cres;
                        }
                        else
                        {
                            Log.Debug("Unsupported compression type");
                            break;
                        }

                        // The decoded JSON-RPC text is handed to the device under this site's
                        // name.
                        _vpn.SendTo(Name, ASCIIEncoding.ASCII.GetString(p, position, length));

                        break;
                    }
                case VpnSubTypeFragment:
                    {
                        // A fragment must carry its 6-byte header plus more than 5 data bytes.
                        if (plen <= 6 + 5)
                        /* VpnSubTypeFragment - plen + subtype + fragmentlength + VpnTypeCtrl+VpnSubTypeJsonRpc+uncompressed */
                        {
                            /* Too Short Message */
                            Log.Debug("Too short fragment");
                            fragmentPacketPos = 0;
                            fragmentPacket = null;
                            break;
                        }
                        // Bytes still to come after this chunk, read from offsets 6 to 9.
                        uint fragmentlength = GetUInt32(packet, 4 + 2);
                        uint chunklen = (uint)(plen - CTRL_FRAGMENT_HDR_SIZE); // Remove subtype, fragmentlength header

                        if (fragmentPacketPos == 0)
                        {
                            // First chunk
                            fragmentSubtype = packet[4];
                            fragmentCompression = packet[4 + 1];
                            // Keeps 5 header bytes plus the total length within int, so later
                            // sizes and casts cannot overflow.
                            if (fragmentlength > (uint)int.MaxValue - CTRL_MSG_HDR_SIZE - CTRL_COMPRESSION_HDR_SIZE - chunklen)
                            {
                                Log.Debug("Fragmented packet too long");
                                fragmentPacketPos = 0;
                                fragmentPacket = null;
                                break;
                            }
                            fragmentTotalLength = fragmentlength + chunklen;
                            // The buffer starts sized for the first chunk and grows below, capped
                            // at 5 + the total length.
                            fragmentPacket = new byte[CTRL_MSG_HDR_SIZE + CTRL_COMPRESSION_HDR_SIZE + chunklen];
                        }
                        else
                        {
                            // A later chunk must repeat the subtype and compression, and its
                            // remaining count must match what is left. For example, for a
                            // 150000-byte payload sent in chunks of 65529, 65529 and 18942, the
                            // counts are 84471, 18942 and 0, and 150000 - 65529 == 18942 + 65529.
                            if (packet[4] != fragmentSubtype || packet[4 + 1] != fragmentCompression ||
                                    chunklen > fragmentTotalLength - fragmentPacketPos ||
                                    fragmentTotalLength - fragmentPacketPos != (fragmentlength + chunklen))
                            {
                                /* Wrong Fragment */
                                Log.Debug("Out of order fragment");
                                fragmentPacketPos = 0;
                                fragmentPacket = null;
                                break;
                            }
                        }

                        int needed = CTRL_MSG_HDR_SIZE + CTRL_COMPRESSION_HDR_SIZE + (int)(fragmentPacketPos + chunklen);
                        if (fragmentPacket.Length < needed)
                        {
                            // Doubling keeps the number of copies low for many chunks, and the Min
                            // cap stops the buffer from growing past the final size.
                            long grown = Math.Max((long)needed, 2L * fragmentPacket.Length);
                            Array.Resize(ref fragmentPacket, (int)Math.Min(grown, CTRL_MSG_HDR_SIZE + CTRL_COMPRESSION_HDR_SIZE + (long)fragmentTotalLength));
                        }

                        // Chunk data after the 10-byte fragment header lands after the rebuilt
                        // 5-byte header (4 header bytes plus compression) at the current offset.
                        Array.Copy(packet, CTRL_MSG_HDR_SIZE + CTRL_FRAGMENT_HDR_SIZE, fragmentPacket, CTRL_MSG_HDR_SIZE + CTRL_COMPRESSION_HDR_SIZE + fragmentPacketPos, chunklen);
                        fragmentPacketPos += chunklen;

                        // The packet is not complete yet; state is kept for the next chunk.
                        if (fragmentPacketPos != fragmentTotalLength)
                        {
                            break;
                        }

                        fragmentPacket[0] = VpnTypeCtrl; // Type
                        fragmentPacket[1] = fragmentSubtype; // Subtype
                        // The 16-bit field cannot hold a large total, so it is zeroed and the real
                        // length is passed as len with checkHeader false.
                        fragmentPacket[2] = fragmentPacket[3] = 0; // Length - recalculate
                        fragmentPacket[4] = fragmentCompression; // Compression

                        // The rebuilt packet is dispatched on the embedded subtype, such as
                        // JSONRPC, which then reads the compression from byte 4 and data from byte
                        // 5.
                        HandleControlPacket(fragmentPacket, CTRL_MSG_HDR_SIZE + CTRL_COMPRESSION_HDR_SIZE + (int)fragmentTotalLength, checkHeader: false);

                        // Cleared after the nested call, so a fragment arriving inside it would
                        // not touch this buffer.
                        fragmentPacketPos = 0;
                        fragmentPacket = null;
                        break;
                    }
                case VpnSubTypeAppHealth:
                    {
                        // Skip processing for single gateways
                        if (Gateways.Count > 1)
                        {
                            // The payload is one byte followed by two big-endian 32-bit counts:
                            // total apps at offset 5 and unhealthy apps at offset 9.
                            if (plen == 9)
                            {
                                _currentVpnGateway.AppsTotal = GetUInt32(packet, 5);
                                _currentVpnGateway.AppsUnhealthy = GetUInt32(packet, 9);
                                _currentVpnGateway.AppsHealthTime = DateTime.Now;

                                Log.Info($"[{_currentVpnGateway.Id}] Got AppHealth {_currentVpnGateway.AppsUnhealthy}/{_currentVpnGateway.AppsTotal}");

                                // A false result asks the device to reconnect this site, giving
                                // PickGateway a chance to choose a healthier gateway.
                                if (!CheckAppHealth())
                                    _vpn.ReconnectSite(this);
                            }
                            else
                            {
                                Log.Warn("Bad apphealth message");
                            }
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Returns false when some other gateway looks healthier than the current one; Connect must
        /// have run first, since this reads _currentVpnGateway.
        /// </summary>
        public bool CheckAppHealth()
        {
            var now = DateTime.Now;

            // Reports older than 600 seconds are dropped, so stale bad figures stop counting
            // against a gateway.
            foreach (var gw in Gateways)
            {
                // More than 10 minutes old, reset AppsUnhealthy
                if (gw.AppsHealthTime > DateTime.MinValue
                    && now.Subtract(gw.AppsHealthTime).TotalSeconds > 600.0)
                {
                    Log.Info($"[{gw.Id}] Reset AppHealth");
                    gw.AppsTotal = 0;
                    gw.AppsUnhealthy = 0;
                    gw.AppsHealthTime = DateTime.MinValue;
                }
            }

            // A gateway qualifies only if it has not been marked dead in the last 120 seconds. For
            // example, with the current gateway at 3 unhealthy and another at 0 that has never
            // failed, this returns false.
            foreach (var gw in Gateways)
            {
                // If current is unhealthy and another within 2 minutes is healthier, reconnect
                if (now.Subtract(gw.DeadAt).TotalSeconds > 120.0
                    && gw.AppsUnhealthy < _currentVpnGateway.AppsUnhealthy)
                {
                    Log.Warn("Unhealthy gateway detected");
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Big-endian read of 4 bytes; for example, 00 00 01 02 gives 258.
        /// </summary>
        uint GetUInt32(byte[] x, int pos)
        {
            return (((UInt32)x[pos]) << 24) + (((UInt32)x[pos + 1]) << 16) + (((UInt32)x[pos + 2]) << 8) + (UInt32)x[pos + 3];
        }

        /// <summary>
        /// Compares the new list with the old dynamic routes and sends only the changes to the
        /// device. Routes also listed in the static Routes are never added or removed here.
        /// </summary>
        void UpdateDynamicRoutes(List<string> routes)
        {
            foreach (string route in _dynamicRoutes)
            {
                if (!routes.Exists(x => x.Equals(route)) && !Routes.Exists(x => x.Equals(route)))
                {
                    Log.Debug("Route " + route + " was removed, removing from SdpProxy");
                    _vpn.RemoveSiteRoute(ProxySiteId, route);
                }
            }
            // New entries already present in the old list are skipped, so an unchanged route is
            // not re-added.
            foreach (string route in routes)
            {
                if (!_dynamicRoutes.Exists(x => x.Equals(route)) && !Routes.Exists(x => x.Equals(route)))
                {
                    Log.Debug("Route " + route + " was added, updating in SdpProxy");
                    _vpn.AddSiteRoute(ProxySiteId, route);
                }
            }
            // The list reference is replaced, so DynamicRoutes returns the new list from now on.
            _dynamicRoutes = routes;
        }

        /// <summary>
        /// Wraps a JSON-RPC message in a control packet and writes it to the tunnel, fragmenting it
        /// when it is too long. It returns true only if every write reported the full length; with
        /// no tunnel open, every write counts as -1 and the result is false.
        /// </summary>
        public bool SendTo(String msg, bool cache = true)
        {
            // Replayed logins pass cache false so they do not parse their own message back into
            // the cache.
            if (cache)
                UpdateCachedTokens(msg);
            // The packet is header, one compression byte, then the ASCII text at offset 5.
            byte[] m = ASCIIEncoding.ASCII.GetBytes(msg);
            int ml = m.Length;
            byte[] buffer = new byte[CTRL_MSG_HDR_SIZE + CTRL_COMPRESSION_HDR_SIZE + ml];
            buffer[0] = VpnTypeCtrl;
            buffer[1] = VpnSubTypeJsonRpc;
            buffer[4] = Uncompressed; // No compression yet
            System.Buffer.BlockCopy(m, 0, buffer, CTRL_MSG_HDR_SIZE + CTRL_COMPRESSION_HDR_SIZE, ml);

            // Compressed output goes into the same buffer at offset 5 with a limit of the original
            // length, so compression is used only when its result fits in that space.
            if (ml > 100)
            {
                // Compress
                int res = OpenSslWrapper.shim_pack(ZlibCompression, m, ml,
                                                   buffer, CTRL_MSG_HDR_SIZE + CTRL_COMPRESSION_HDR_SIZE, ml);
                // If compressed len >= original, don't bother
                if (res > 0)
                {
                    ml = res;
                    buffer[4] = ZlibCompression;
                }
            }
            // From here on, ml counts the compression byte as well, matching what the length field
            // covers.
            ml++; // Add Compression
            bool result = false;

            // Over DTLS the whole packet must fit one 0x4000-byte record; longer messages are
            // refused without sending anything.
            if (ml + 4 > TLS_RECORD_SIZE && _currentVpnGateway.Protocol.Equals("dtls")) {
                Log.Debug($"Packet size too large for DTLS: {ml+4}");
                return false;
            }

            // A payload of more than 0xffff bytes cannot be described by the 16-bit length field,
            // so it is sent as FRAGMENT packets.
            if (ml > 0xffff)
            {
                // Fragment packet
                result = true;
                int pos = 0;
                ml--; // Drop compression from chunk
                // One buffer is reused for every chunk; its size is the largest fragment packet.
                byte[] fragmentPacket = new byte[MAX_PACKET_SIZE];

                while (pos < ml)
                {
                    fragmentPacket[0] = VpnTypeCtrl;
                    fragmentPacket[1] = VpnSubTypeFragment;
                    // Each chunk takes up to 65529 bytes; the last one takes whatever remains.
                    int fragmentlength = ml - pos;
                    if (fragmentlength > MAX_FRAGMENT_DATA_LEN)
                    {
                        // Packet too long put in many chuncks
                        fragmentlength = MAX_FRAGMENT_DATA_LEN;
                    }
                    // The length field covers the 6-byte fragment header plus the chunk.
                    fragmentPacket[2] = (byte)((fragmentlength + 6) / 256);
                    fragmentPacket[3] = (byte)((fragmentlength + 6) % 256);
                    // Put Embedded SubType
                    fragmentPacket[4] = VpnSubTypeJsonRpc;
                    // Put Embedded Compression
                    fragmentPacket[5] = ZlibCompression;
                    // Put embedded original length
                    int lenleft = ml - pos - fragmentlength;
                    // Bytes still to come after this chunk, big-endian; the last chunk carries 0,
                    // which tells the receiver it is complete.
                    fragmentPacket[6] = (byte)((lenleft >> 24) & 0xff);
                    fragmentPacket[7] = (byte)((lenleft >> 16) & 0xff);
                    fragmentPacket[8] = (byte)((lenleft >> 8) & 0xff);
                    fragmentPacket[9] = (byte)(lenleft & 0xff);
                    // Copy Content
                    Array.Copy(buffer, CTRL_MSG_HDR_SIZE + CTRL_COMPRESSION_HDR_SIZE + pos, fragmentPacket, CTRL_MSG_HDR_SIZE + CTRL_FRAGMENT_HDR_SIZE, fragmentlength);

                    // A short or failed write stops the loop, and the chunks still unsent are
                    // dropped.
                    if ((_tunnelCtx != IntPtr.Zero ? OpenSslWrapper.shim_write(_tunnelCtx, fragmentPacket, CTRL_MSG_HDR_SIZE + CTRL_FRAGMENT_HDR_SIZE + fragmentlength) : -1) != (CTRL_MSG_HDR_SIZE + CTRL_FRAGMENT_HDR_SIZE) + fragmentlength)
                    {
                        result = false;
                        break;
                    }

                    pos += fragmentlength;
                }
            }
            else
            {
                // Normal packet
                buffer[2] = (byte)((ml) / 256);
                // The length field holds the text length plus the compression byte, for example
                // 0x01 0x2C for 300 bytes.
                buffer[3] = (byte)((ml) % 256);
                result = (_tunnelCtx != IntPtr.Zero ? OpenSslWrapper.shim_write(_tunnelCtx, buffer, CTRL_MSG_HDR_SIZE + ml) : -1) == (CTRL_MSG_HDR_SIZE + ml);
            }
            // false means the message was not fully written; the caller decides whether to retry
            // or reconnect.
            return result;
        }
    }
}
