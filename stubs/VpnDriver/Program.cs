// Stand-in for the VPN driver service (pipe "evsatixdriver") and for the sites' gateways behind
// it, which cannot be had here. It speaks the client's driver protocol (JSON-RPC, one JSON text per
// line; see VpnDriver in Shared): it takes the site configuration, reports each site as
// up through its first gateway when the configuration holds a client certificate (and as
// disconnected, with the reason, when it does not), and answers each gateway's control channel
// as a gateway would: "login" and "update-tokens" succeed when the claims token reads and the
// entitlement token names that gateway, and fail with the gateway's error code otherwise. With
// accepted tokens it tells the site's apps (on_app_update): the entitlements that carry an app
// shortcut, with their remedies, and prints the device claims of the untrusted claims token. No
// tunnel is made: no packet is carried.
//
//   mono VpnDriver.exe [--remedy "message"] [--request 'METHOD{json}']... [--commands]
// After its first login each gateway makes the requests given, in order: --remedy "message" is
// on_display_message, and --request names any of the gateway's requests with its parameters, e.g.
//   on_reason{"message":"Why?","claimSuffix":"audit"}
//   on_otp_authentication{"message":"Code","claimSuffix":"wiki","providerId":"<guid>"}
//   on_password_authentication{"message":"Password","claimSuffix":"wiki"}
//   on_token_renewal_notification{"timeLeft":60}        (the id is the claims token's)
//   on_token_revocation{"reason":"Revoked","timeLeft":0} (the id is the claims token's)
//   on_session_removed{"reason":"Removed by the administrator"}
// A remedy is answered when the tokens of an update-tokens carry it: the reason in the untrusted
// claims under the claim suffix, "otp" or "password" in the claims under the claim suffix (the
// controller stand-in adds them), a renewal, revocation or removed session by a new claims token.
// With --commands, each line on its standard input raises a driver event at every connected client:
//   pause on | pause off          on_pause (the always-on service stops and starts again)
//   out-of-sync                   on_out_of_sync (the driver has lost the site configuration)
//   error CODE MESSAGE            on_driver_error (CODE: a VpnDriverError name or number)
//   channel-error SITE-ID         on_control_channel_error (the site's gateway channel broke)
//   request METHOD{json}          each logged-in gateway makes that request (as --request)
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Shared.Base.Stream;
using Shared.Client.Logic.Components.Controller.Contracts;
using Shared.Client.Tokens;
using Shared.Communication.JsonRpc;
using Shared.Communication.JsonRpc.Interfaces;
using Windows.Shared.Pipe;

namespace VpnDriver
{
    public class DriverService : IJsonRpcService
    {
        // The gateway's error codes (ControlChannelClient in Shared).
        private const int ServerError = 1;
        private const int InvalidMessage = 2;
        private const int ClaimsTokenInvalid = 3;
        private const int EntitlementTokenInvalid = 4;

        private readonly List<JObject> _requests;
        private readonly ConcurrentDictionary<string, string> _gatewayOfSite = new ConcurrentDictionary<string, string>();
        private readonly ConcurrentDictionary<string, List<JObject>> _pending = new ConcurrentDictionary<string, List<JObject>>();
        private readonly ConcurrentDictionary<string, string> _claimsTokenIdOfSite = new ConcurrentDictionary<string, string>();
        private JObject _configuration;
        public JsonRpcWorker Client { get; set; }

        /// <param name="requests">Each a JSON-RPC notification: method and params.</param>
        public DriverService(List<JObject> requests)
        {
            _requests = requests;
        }

        public bool synchronize_site_config(JObject siteConfig)
        {
            _configuration = siteConfig;
            Console.WriteLine($"site configuration: {siteConfig["sites"]?.Count() ?? 0} site(s)");
            ReportStatus();
            return true;
        }

        public bool undeploy()
        {
            Console.WriteLine("undeploy");
            _configuration = null;
            _gatewayOfSite.Clear();
            ReportStatus();
            return true;
        }

        public void set_log_level(string level)
        {
            Console.WriteLine("log level " + level);
        }

        public void enable_fips_mode()
        {
            Console.WriteLine("FIPS mode enabled");
        }

        public void gateway_disconnected(JArray gateways)
        {
            Console.WriteLine("gateways reported disconnected: " + gateways);
        }

        /// <summary>
        /// A message from the client to a site's gateway: the gateway answers it.
        /// </summary>
        public void send_control_channel_message(JObject contract)
        {
            var siteId = (string)contract["site-id"];
            var message = (JObject)contract["message"];
            var method = (string)message["method"];
            Console.WriteLine($"site {siteId}: {method}");
            if (message["id"] == null)
            {
                return;
            }
            JObject reply;
            if (!_gatewayOfSite.TryGetValue(siteId, out var gateway))
            {
                reply = Error(message, ServerError, "The site is not connected.");
            }
            else if (method == "login" || method == "update-tokens")
            {
                reply = CheckTokens(message, (JObject)message["params"], gateway);
            }
            else
            {
                reply = Error(message, InvalidMessage, $"Unknown method '{method}'.");
            }
            Client.NotificationWithObject("on_control_channel_message", new { site_id = siteId, message = reply });
            if (reply["result"] == null)
            {
                return;
            }
            var tokens = (JObject)message["params"];
            SendApps(siteId, (string)tokens["entitlementToken"]);
            var claims = TokenParser.ParsePayload<JObject>((string)tokens["claimsToken"]);
            var untrustedClaims = tokens["untrustedClaimsToken"]?.Type == JTokenType.String
                ? TokenParser.ParsePayload<JObject>((string)tokens["untrustedClaimsToken"]) : new JObject();
            foreach (var claim in untrustedClaims.Properties())
            {
                Console.WriteLine($"gateway {gateway}: claim {claim.Name} = {claim.Value.ToString(Formatting.None)}");
            }
            _claimsTokenIdOfSite[siteId] = (string)claims["tokenId"];
            if (_pending.TryAdd(siteId, new List<JObject>()))
            {
                // A while after the login, as a gateway that has evaluated the session's policies.
                Task.Delay(3000).ContinueWith(_ => SendRequests(siteId, gateway, _requests));
            }
            else
            {
                CheckAnswers(siteId, gateway, claims, untrustedClaims);
            }
        }

        private void SendRequests(string siteId, string gateway, IEnumerable<JObject> requests)
        {
            var claimsTokenId = _claimsTokenIdOfSite[siteId];
            foreach (var request in requests.Select(request => (JObject)request.DeepClone()))
            {
                var parameters = (JObject)request["params"];
                var method = (string)request["method"];
                if (method == "on_token_renewal_notification" || method == "on_token_revocation")
                {
                    parameters["id"] = parameters["id"] ?? claimsTokenId;
                }
                else if (method != "on_session_removed")
                {
                    parameters["actionIdentifier"] = parameters["actionIdentifier"] ?? $"remedy-{siteId}-{_pending[siteId].Count}";
                }
                Console.WriteLine($"gateway {gateway}: asks {method} {parameters.ToString(Formatting.None)}");
                Client.NotificationWithObject("on_control_channel_message", new { site_id = siteId, message = request });
                request["tokenId"] = claimsTokenId;
                _pending[siteId].Add(request);
            }
        }

        /// <summary>
        /// The requests that new tokens answer, as a gateway checks them.
        /// </summary>
        private void CheckAnswers(string siteId, string gateway, JObject claims, JObject untrustedClaims)
        {
            foreach (var request in _pending[siteId].ToList())
            {
                var parameters = (JObject)request["params"];
                var suffix = (string)parameters["claimSuffix"] ?? "";
                JToken answer;
                switch ((string)request["method"])
                {
                    case "on_reason":
                        answer = (untrustedClaims["reason"] as JObject)?[suffix];
                        break;
                    case "on_otp_authentication":
                        answer = (claims["plainClaims"]?["otp"] as JObject)?[suffix];
                        break;
                    case "on_password_authentication":
                        answer = (claims["plainClaims"]?["password"] as JObject)?[suffix];
                        break;
                    case "on_token_renewal_notification":
                    case "on_token_revocation":
                    case "on_session_removed":
                        answer = (string)claims["tokenId"] == (string)request["tokenId"] ? null : "new claims token " + claims["tokenId"];
                        break;
                    default:
                        continue;
                }
                if (answer != null)
                {
                    _pending[siteId].Remove(request);
                    Console.WriteLine($"gateway {gateway}: {request["method"]} answered: {answer}");
                }
            }
        }

        /// <summary>
        /// The site's apps, as a gateway tells them: one for each entitlement of the token that
        /// carries an app shortcut, with the remedies that its entitlement lists.
        /// </summary>
        private void SendApps(string siteId, string entitlementToken)
        {
            var apps = new JObject();
            foreach (var entitlement in TokenParser.ParsePayload<JObject>(entitlementToken)["entitlements"] ?? new JArray())
            {
                var shortcut = entitlement["appShortcut"];
                if (shortcut == null || shortcut.Type == JTokenType.Null)
                {
                    continue;
                }
                apps[(string)entitlement["name"]] = new JObject
                {
                    ["displayName"] = shortcut["name"] ?? entitlement["displayName"] ?? entitlement["name"],
                    ["status"] = "Available",
                    ["appData"] = new JObject { ["url"] = shortcut["url"], ["colorCode"] = shortcut["colorCode"] },
                    ["remedies"] = entitlement["remedies"] ?? new JArray()
                };
            }
            Console.WriteLine($"site {siteId}: apps {string.Join(", ", apps.Properties().Select(app => app.Name))}");
            var update = new JObject { ["jsonrpc"] = "2.0", ["method"] = "on_app_update", ["params"] = new JObject { ["apps"] = apps } };
            Client.NotificationWithObject("on_control_channel_message", new { site_id = siteId, message = update });
        }

        private static JObject CheckTokens(JObject message, JObject tokens, string gateway)
        {
            try
            {
                TokenParser.ParseClaimsToken((string)tokens["claimsToken"]);
            }
            catch (Exception e) when (e is FormatException || e is ArgumentException || e is NullReferenceException)
            {
                return Error(message, ClaimsTokenInvalid, "The claims token is not valid.");
            }
            try
            {
                var site = TokenParser.ParseAuthorizationData(new AuthorizationResponseContract
                {
                    Sites = new List<SiteInfoContract> { new SiteInfoContract { EntitlementToken = (string)tokens["entitlementToken"] } }
                });
                var entitlements = site.Tokens[0].SiteEntitlements.Entitlements.Count;
                Console.WriteLine($"gateway {gateway}: tokens accepted, {entitlements} entitlement(s)");
                return new JObject { ["jsonrpc"] = "2.0", ["id"] = message["id"], ["result"] = true };
            }
            catch (Exception e) when (e is FormatException || e is ArgumentException || e is NullReferenceException)
            {
                return Error(message, EntitlementTokenInvalid, "The entitlement token is not valid.");
            }
        }

        private static JObject Error(JObject message, int code, string text)
        {
            return new JObject { ["jsonrpc"] = "2.0", ["id"] = message["id"], ["error"] = new JObject { ["code"] = code, ["message"] = text } };
        }

        /// <summary>
        /// Each site is connected through its first gateway when there is a client certificate.
        /// </summary>
        private void ReportStatus()
        {
            var statuses = new JObject();
            string ip4 = null;
            var hasCertificate = !string.IsNullOrEmpty((string)_configuration?["clientp12"]);
            foreach (var site in _configuration?["sites"] ?? new JArray())
            {
                var gateway = site["gateways"]?.FirstOrDefault();
                var connected = gateway != null && hasCertificate;
                if (connected)
                {
                    _gatewayOfSite[(string)site["id"]] = (string)gateway["id"];
                    ip4 = ip4 ?? (string)site["ip4"];
                }
                statuses[(string)site["id"]] = new JObject
                {
                    ["gw-id"] = (string)gateway?["id"],
                    ["host"] = (string)gateway?["address"],
                    ["status"] = connected ? "up" : "disconnected",
                    ["error"] = connected ? "" : hasCertificate ? "The site has no gateway." : "No client certificate.",
                    ["protocol-version"] = 1
                };
                Console.WriteLine($"site {site["id"]}: {(connected ? "connected through " + gateway["id"] : "disconnected")}");
            }
            Client?.NotificationWithObject("on_site_status", new { sites = statuses, ip4, ip6 = (string)null });
        }

        public void on_error(long code, string message)
        {
            Console.WriteLine($"client error {code}: {message}");
        }

        /// <summary>
        /// Raises the event that a line of the standard input names.
        /// </summary>
        public void Raise(string line)
        {
            var words = line.Trim().Split(new[] { ' ' }, 3);
            switch (words[0])
            {
                case "pause":
                    Client.NotificationWithObject("on_pause", new { pause = words.Length > 1 && words[1] == "on" });
                    break;
                case "out-of-sync":
                    Client.NotificationWithObject("on_out_of_sync", null);
                    break;
                case "error" when words.Length > 1:
                    Client.NotificationWithObject("on_driver_error", new { code = int.TryParse(words[1], out var number) ? (object)number : words[1], message = words.Length > 2 ? words[2] : "" });
                    break;
                case "channel-error" when words.Length > 1:
                    Client.NotificationWithObject("on_control_channel_error", new { site_id = words[1] });
                    break;
                case "request" when words.Length > 1:
                    foreach (var site in _pending.Keys)
                    {
                        SendRequests(site, _gatewayOfSite[site], new[] { Program.Request(line.Trim().Substring(8)) });
                    }
                    break;
                default:
                    Console.WriteLine($"unknown command '{line}'");
                    return;
            }
            Console.WriteLine("raised " + line.Trim());
        }
    }

    public static class Program
    {
        private static JObject Notification(string method, JObject parameters)
        {
            return new JObject { ["jsonrpc"] = "2.0", ["method"] = method, ["params"] = parameters };
        }

        /// <summary>
        /// A gateway request written as METHOD or METHOD{json}.
        /// </summary>
        public static JObject Request(string text)
        {
            var brace = text.IndexOf('{');
            return Notification(brace < 0 ? text : text.Substring(0, brace), brace < 0 ? new JObject() : JObject.Parse(text.Substring(brace)));
        }

        public static int Main(string[] args)
        {
            var requests = new List<JObject>();
            for (var at = 0; at < args.Length - 1; at++)
            {
                if (args[at] == "--remedy")
                {
                    requests.Add(Notification("on_display_message", new JObject { ["message"] = args[at + 1] }));
                }
                else if (args[at] == "--request")
                {
                    requests.Add(Request(args[at + 1]));
                }
            }
            var services = new ConcurrentDictionary<DriverService, bool>();
            var server = new PipeServerFactory("evsatixdriver", PipeServerFactory.AdminAccessRule, "VPN driver").Create(false);
            server.OnConnectionOpen += communication =>
            {
                Console.WriteLine("client connected");
                var service = new DriverService(requests);
                var worker = new JsonRpcWorker(service, new TextLineStreamToMessageCommunication(communication), "driver", true);
                service.Client = worker;
                worker.OnDisconnected += () =>
                {
                    services.TryRemove(service, out _);
                    Console.WriteLine("client disconnected");
                };
                services[service] = true;
                worker.Start();
            };
            server.Start();
            Console.WriteLine("VPN driver stand-in listening on pipe evsatixdriver");
            string line;
            while (args.Contains("--commands") && (line = Console.ReadLine()) != null)
            {
                foreach (var service in services.Keys)
                {
                    service.Raise(line);
                }
            }
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
