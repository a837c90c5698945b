// Stand-in for the controller, the sign-in and configuration server of the zero-trust system,
// which cannot be had here. It serves the REST API (v4) the client calls, over HTTPS on
// 127.0.0.1 only, and computes each answer from the request and its own config (controller.json):
// users with passwords (one of them must on-board with a one-time code), identity providers,
// sites with their gateways and entitlements. At its first start it makes a CA (in the state
// folder); it signs its server certificate, the client certificates it is asked for, and its
// tokens (JWT, RS256) with it. A plain SAML identity provider page (/saml/login) posts a
// SAMLResponse (its own signed format) to the client's return server on 127.0.0.1:29001.
// It also serves the tunnel end of each site's gateway (the host:port of the gateway) for the
// proxy client: TLS with the client certificate the CA signed; it says READY, answers PING and
// the control channel's "login" and "update-tokens", and carries no packets.
//
//   dotnet out/controller/Controller.dll [controller.json]
// It prints one profile link per identity provider: the controller URL with its configuration
// (CA fingerprint, identity provider), for the client's setup.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

namespace Controller
{
    public class Config
    {
        public int Port { get; set; }
        public string StateFolder { get; set; }
        public List<IdentityProvider> IdentityProviders { get; set; } = new();
        public List<User> Users { get; set; } = new();
        public List<SiteConfig> Sites { get; set; } = new();
        public string MessageOfTheDay { get; set; }
        public string ClientUpdateUrl { get; set; }
        public int InactivityTimeoutMinutes { get; set; }
        /// <summary>
        /// What the client reports of its device after each login: command, claimName, parameters
        /// (a "runScript" claim runs the device script its "name" parameter names).
        /// </summary>
        public JsonArray OnDemandClaims { get; set; } = new();
        /// <summary>
        /// Device scripts: name and filename, the file beside the config.
        /// </summary>
        public List<DeviceScript> DeviceScripts { get; set; } = new();
    }

    public class IdentityProvider
    {
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public string Type { get; set; }
        public bool Default { get; set; }
    }

    public class DeviceScript
    {
        public string Name { get; set; }
        public string Filename { get; set; }
    }

    public class User
    {
        public string Username { get; set; }
        public string Password { get; set; }
        public bool OnBoardingOtp { get; set; }
        /// <summary>
        /// A second factor asked at each login: "Known" (an authenticator set up already, with
        /// OtpSecret), "Push" (approved at /push; SendPassword, Timeout) or "RadiusChallenge"
        /// (ChallengeMessage, Timeout; answered with the code of OtpSecret).
        /// </summary>
        public string SecondFactor { get; set; }
        public string OtpSecret { get; set; }
        public bool SendPassword { get; set; }
        public int Timeout { get; set; }
        public string ChallengeMessage { get; set; }
    }

    public class SiteConfig
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string ShortName { get; set; }
        public string SpaKey { get; set; }
        public List<JsonObject> Gateways { get; set; } = new();
        public List<string> Routes { get; set; } = new();
        public List<JsonObject> Entitlements { get; set; } = new();
    }

    public class HttpError : Exception
    {
        public HttpError(int status, object body, string location = null) : base(status.ToString())
        {
            Status = status;
            Body = body;
            Location = location;
        }

        public int Status { get; }
        public string Location { get; }
        public object Body { get; }
    }

    public static class Program
    {
        private static Config _config;
        private static string _configPath;
        private static X509Certificate2 _ca;
        private static RSA _caKey;
        private static readonly ConcurrentDictionary<string, string> OtpSecrets = new();
        private static readonly ConcurrentDictionary<string, string> RadiusStates = new();
        private static readonly ConcurrentDictionary<string, TaskCompletionSource<bool>> Pushes = new();
        private static readonly JsonSerializerOptions Json = new() { PropertyNamingPolicy = JsonNamingPolicy.CamelCase, PropertyNameCaseInsensitive = true };

        public static void Main(string[] args)
        {
            _configPath = args.Length > 0 ? args[0] : Path.Combine(AppContext.BaseDirectory, "controller.json");
            _config = JsonSerializer.Deserialize<Config>(File.ReadAllText(_configPath), Json);
            Directory.CreateDirectory(_config.StateFolder);
            LoadOrCreateCa();

            var builder = WebApplication.CreateBuilder();
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            var serverCertificate = IssueServerCertificate();
            builder.WebHost.ConfigureKestrel(kestrel => kestrel.Listen(IPAddress.Loopback, _config.Port, listen => listen.UseHttps(serverCertificate)));
            var app = builder.Build();

            app.Use(async (context, next) =>
            {
                try
                {
                    await next();
                }
                catch (HttpError e)
                {
                    context.Response.StatusCode = e.Status;
                    if (e.Location != null)
                    {
                        context.Response.Headers.Location = e.Location;
                    }
                    await context.Response.WriteAsJsonAsync(e.Body, Json);
                }
            });

            app.MapGet("/certificate-authority/ca/", () => new { certificate = _ca.ExportCertificatePem() });
            app.MapGet("/certificate-authority/ca/next", () => Results.NotFound(new { message = "There is no next CA." }));
            app.MapGet("/identity-providers/", () => new { data = _config.IdentityProviders.Select(ProviderObject) });
            app.MapGet("/identity-providers/{name}", (string name) =>
                _config.IdentityProviders.FirstOrDefault(p => p.Name == name || p.DisplayName == name) is { } provider ? Results.Json(ProviderObject(provider), Json) : Results.NotFound());
            app.MapGet("/identity-providers/by-id/{id}", (string id) => Results.NotFound());
            app.MapPost("/authentication/", (JsonObject login) => Authenticate(login));
            app.MapPost("/authentication/on-boarding/otp/initialize/", (JsonObject login) => InitializeOnBoarding(login));
            app.MapPost("/authentication/on-boarding/otp/", (JsonObject login) => OnBoard(login));
            app.MapGet("/authentication/refresh-token", (HttpRequest request) => ClaimsResponse(Bearer(request).User));
            app.MapPost("/authentication/otp/initialize/", (HttpRequest request) => InitializeOtp(Bearer(request).User));
            app.MapPost("/authentication/otp/", (HttpRequest request, JsonObject otp) => ValidateOtp(Bearer(request).User, (string)otp["otp"], (string)otp["claimSuffix"], (string)otp["state"]));
            app.MapPost("/authentication/enter-password", (HttpRequest request, JsonObject body) => EnterPassword(Bearer(request).User, (string)body["password"], (string)body["claimSuffix"]));
            app.MapGet("/authorization/", (HttpRequest request) => Authorize(Bearer(request)));
            app.MapPost("/certificate-authority/csr/client/", (HttpRequest request, JsonObject body) =>
                new { certificate = IssueClientCertificate(Bearer(request).User, (string)body["publicKey"]) });
            app.MapGet("/device-scripts/download", (HttpRequest request) => new
            {
                data = _config.DeviceScripts.Where(script => request.Query["name"].Contains(script.Name) && Bearer(request) != null)
                    .Select(script => new { name = script.Name, filename = script.Filename, file = ScriptFile(script) })
            });
            app.MapGet("/saml/login", () => Results.Content(
                "<html><body><form method='post'>User <input name='username'> Password <input name='password' type='password'>" +
                "<button>Sign in</button></form></body></html>", "text/html"));
            app.MapPost("/saml/login", (HttpRequest request) => SamlLogin(request.Form["username"], request.Form["password"]));
            app.MapGet("/push", () => Results.Content("<html><body>" + string.Concat(Pushes.Keys.Select(user =>
                $"<form method='post'>{user} <input type='hidden' name='username' value='{user}'><button name='answer' value='approve'>Approve</button>" +
                "<button name='answer' value='deny'>Deny</button></form>")) + "</body></html>", "text/html"));
            app.MapPost("/push", (HttpRequest request) => Pushes.TryRemove((string)request.Form["username"], out var push) && push.TrySetResult(request.Form["answer"] == "approve")
                ? Results.Content("<html><body>Answered.</body></html>", "text/html") : Results.NotFound());

            foreach (var gateway in _config.Sites.SelectMany(site => site.Gateways))
            {
                ServeGatewayTunnel((string)gateway["host"], serverCertificate);
            }
            foreach (var provider in _config.IdentityProviders)
            {
                Console.WriteLine($"profile link ({provider.Name}): {ProfileLink(provider.Name)}");
            }
            app.Run();
        }

        private static void ServeGatewayTunnel(string hostPort, X509Certificate2 certificate)
        {
            var separator = hostPort.LastIndexOf(':');
            var listener = new System.Net.Sockets.TcpListener(IPAddress.Parse(hostPort.Substring(0, separator)), int.Parse(hostPort.Substring(separator + 1)));
            listener.Start();
            new System.Threading.Thread(() =>
            {
                while (true)
                {
                    var client = listener.AcceptTcpClient();
                    new System.Threading.Thread(() => Tunnel(client, certificate)) { IsBackground = true }.Start();
                }
            }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// One gateway tunnel: packets are 0xFA control messages (type, subtype, 16-bit length,
        /// payload) or IP packets, which are dropped.
        /// </summary>
        private static void Tunnel(System.Net.Sockets.TcpClient client, X509Certificate2 certificate)
        {
            using (client)
            using (var tls = new System.Net.Security.SslStream(client.GetStream(), false, (sender, clientCertificate, chain, errors) => IssuedByCa(clientCertificate)))
            {
                try
                {
                    tls.AuthenticateAsServer(certificate, true, false);
                    Console.WriteLine($"gateway tunnel for {tls.RemoteCertificate?.Subject}");
                    tls.Write(new byte[] { 0xFA, 0, 0, 0 });
                    var header = new byte[4];
                    while (ReadFully(tls, header, 4))
                    {
                        if (header[0] != 0xFA)
                        {
                            Console.WriteLine("gateway tunnel: this stand-in carries no packets");
                            break;
                        }
                        var payload = new byte[(header[2] << 8) | header[3]];
                        if (!ReadFully(tls, payload, payload.Length))
                        {
                            break;
                        }
                        if (header[0] == 0xFA && header[1] == 2)
                        {
                            tls.Write(Frame(3, payload));
                        }
                        else if (header[0] == 0xFA && header[1] == 7 && payload.Length > 0)
                        {
                            AnswerControlChannel(tls, payload);
                        }
                    }
                }
                catch (Exception e) when (e is IOException || e is System.Security.Authentication.AuthenticationException)
                {
                    Console.WriteLine("gateway tunnel ended: " + e.Message);
                }
            }
        }

        private static void AnswerControlChannel(Stream tls, byte[] payload)
        {
            var json = payload.Skip(1).ToArray();
            if (payload[0] == 2)
            {
                using var inflater = new ZLibStream(new MemoryStream(json), CompressionMode.Decompress);
                using var inflated = new MemoryStream();
                inflater.CopyTo(inflated);
                json = inflated.ToArray();
            }
            var request = JsonNode.Parse(json);
            var method = (string)request["method"];
            Console.WriteLine($"gateway tunnel: {method}");
            if (request["id"] != null && (method == "login" || method == "update-tokens"))
            {
                var reply = JsonSerializer.SerializeToUtf8Bytes(new JsonObject { ["jsonrpc"] = "2.0", ["id"] = request["id"].DeepClone(), ["result"] = true });
                tls.Write(Frame(7, new byte[] { 0 }.Concat(reply).ToArray()));
            }
        }

        private static byte[] Frame(byte subtype, byte[] payload)
        {
            return new byte[] { 0xFA, subtype, (byte)(payload.Length >> 8), (byte)payload.Length }.Concat(payload).ToArray();
        }

        private static bool ReadFully(Stream stream, byte[] buffer, int count)
        {
            for (var read = 0; read < count;)
            {
                var n = stream.Read(buffer, read, count - read);
                if (n <= 0)
                {
                    return false;
                }
                read += n;
            }
            return true;
        }

        private static bool IssuedByCa(X509Certificate certificate)
        {
            if (certificate == null)
            {
                return false;
            }
            var chain = new X509Chain();
            chain.ChainPolicy.TrustMode = X509ChainTrustMode.CustomRootTrust;
            chain.ChainPolicy.CustomTrustStore.Add(_ca);
            chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
            return chain.Build(new X509Certificate2(certificate));
        }

        private static string ProfileLink(string provider)
        {
            var config = JsonSerializer.Serialize(new { caFingerprint = Convert.ToHexString(SHA256.HashData(_ca.RawData)), identityProviderName = provider });
            return $"https://127.0.0.1:{_config.Port}/?config={Base64Url(Encoding.UTF8.GetBytes(config))}";
        }

        private static object ProviderObject(IdentityProvider provider) => new
        {
            name = provider.Name,
            displayName = provider.DisplayName,
            @default = provider.Default,
            type = provider.Type,
            redirectUrl = provider.Type == "Saml" ? $"https://127.0.0.1:{_config.Port}/saml/login" : null
        };

        private static object Authenticate(JsonObject login)
        {
            var provider = _config.IdentityProviders.FirstOrDefault(p => p.Name == (string)login["providerName"])
                           ?? throw new HttpError(404, new { message = "Unknown identity provider." });
            string username;
            switch (provider.Type)
            {
                case "Saml":
                    username = SamlUser((string)login["samlResponse"]);
                    break;
                case "Certificate":
                    username = CertificateUser(login["signedData"] as JsonObject);
                    break;
                default:
                    username = CheckPassword((string)login["username"], (string)login["password"]).Username;
                    break;
            }
            var user = _config.Users.First(u => u.Username == username);
            if (user.SecondFactor != null)
            {
                throw new HttpError(412, new { message = "A second factor is required.", otpRequired = true, otpMessage = user.SecondFactor == "RadiusChallenge" ? "%RADIUS_MESSAGE%" : "Confirm the login with your second factor." });
            }
            if (user.OnBoardingOtp && (string)login["onBoardingCookie"] != OnBoardingCookie(user.Username))
            {
                throw new HttpError(412, new { message = "On-boarding required.", otpRequired = true, otpMessage = "Scan the secret into your authenticator and enter its code." });
            }
            return ClaimsResponse(username);
        }

        private static User CheckPassword(string username, string password)
        {
            // The users are read at each check, so that a password changed in the config applies at once.
            return JsonSerializer.Deserialize<Config>(File.ReadAllText(_configPath), Json).Users.FirstOrDefault(u => u.Username == username && u.Password == password)
                   ?? throw new HttpError(401, new { message = "Wrong username or password." });
        }

        private static object InitializeOnBoarding(JsonObject login)
        {
            return Seed(CheckPassword((string)login["username"], (string)login["password"]));
        }

        private static object OnBoard(JsonObject login)
        {
            var user = CheckPassword((string)login["username"], (string)login["password"]);
            CheckSecondFactor(user, (string)login["otp"]?["otp"], (string)login["otp"]?["state"]);
            var response = ClaimsResponse(user.Username);
            response["onBoardingCookie"] = OnBoardingCookie(user.Username);
            return response;
        }

        private static object InitializeOtp(string username)
        {
            return Seed(_config.Users.First(u => u.Username == username));
        }

        /// <summary>
        /// What the user's second factor needs: a new secret to scan, a push, a RADIUS challenge
        /// (a new state for each), or nothing new for an authenticator set up already.
        /// </summary>
        private static object Seed(User user)
        {
            switch (user.SecondFactor)
            {
                case "Known":
                    return new { type = "Known" };
                case "Push":
                    return new { type = "Push", sendPassword = user.SendPassword, timeout = user.Timeout };
                case "RadiusChallenge":
                    var state = Guid.NewGuid().ToString("N");
                    RadiusStates[state] = user.Username;
                    return new { type = "RadiusChallenge", responseMessage = user.ChallengeMessage, state, timeout = user.Timeout };
                default:
                    return new { type = "Secret", secret = OtpSecret(user), otpAuthUrl = $"otpauth://totp/{user.Username}?secret={OtpSecret(user)}" };
            }
        }

        /// <summary>
        /// A push waits for the user's answer at /push (or the time-out); a RADIUS answer needs the
        /// state of a challenge made for the user and not answered yet; else the code of the secret.
        /// </summary>
        private static void CheckSecondFactor(User user, string otp, string state)
        {
            if (user.SecondFactor == "Push")
            {
                if (user.SendPassword && otp != user.Password)
                {
                    throw new HttpError(401, new { message = "Wrong username or password." });
                }
                var push = Pushes[user.Username] = new TaskCompletionSource<bool>();
                Console.WriteLine($"push for {user.Username}: approve or deny at https://127.0.0.1:{_config.Port}/push");
                var answered = push.Task.Wait(TimeSpan.FromSeconds(user.Timeout));
                Pushes.TryRemove(new KeyValuePair<string, TaskCompletionSource<bool>>(user.Username, push));
                if (!answered || !push.Task.Result)
                {
                    throw new HttpError(401, new { message = answered ? "The push was denied." : "The push was not answered in time." });
                }
                return;
            }
            if (user.SecondFactor == "RadiusChallenge" && !(state != null && RadiusStates.TryRemove(state, out var challenged) && challenged == user.Username))
            {
                throw new HttpError(401, new { message = "Unknown or answered RADIUS challenge." });
            }
            if (!Totp.Verify(OtpSecret(user), otp))
            {
                throw new HttpError(401, new { message = "Wrong one-time code." });
            }
        }

        /// <summary>
        /// A gateway's one-time code remedy: the new claims carry "otp" under the claim suffix.
        /// </summary>
        private static object ValidateOtp(string username, string otp, string claimSuffix, string state)
        {
            CheckSecondFactor(_config.Users.First(u => u.Username == username), otp, state);
            return ClaimsResponse(username, "otp", claimSuffix);
        }

        /// <summary>
        /// A gateway's password remedy: the new claims carry "password" under the claim suffix.
        /// </summary>
        private static object EnterPassword(string username, string password, string claimSuffix)
        {
            return ClaimsResponse(CheckPassword(username, password).Username, "password", claimSuffix);
        }

        private static byte[] ScriptFile(DeviceScript script)
        {
            return File.ReadAllBytes(Path.Combine(Path.GetDirectoryName(_configPath), script.Filename));
        }

        private static string OtpSecret(User user)
        {
            return user.OtpSecret ?? OtpSecrets.GetOrAdd(user.Username, name =>
            {
                var file = Path.Combine(_config.StateFolder, $"otp-{name}.secret");
                if (!File.Exists(file))
                {
                    File.WriteAllText(file, Totp.Base32(RandomNumberGenerator.GetBytes(20)));
                }
                return File.ReadAllText(file);
            });
        }

        private static string OnBoardingCookie(string username)
        {
            return Convert.ToHexString(HMACSHA256.HashData(_ca.GetPublicKey(), Encoding.UTF8.GetBytes("onboarded:" + username)));
        }

        /// <param name="remedy">A remedy that was answered: a claim of its name holds the time under the claim suffix.</param>
        private static JsonObject ClaimsResponse(string username, string remedy = null, string claimSuffix = null)
        {
            var plainClaims = new JsonObject { ["user"] = new JsonObject { ["username"] = username } };
            if (remedy != null)
            {
                plainClaims[remedy] = new JsonObject { [claimSuffix ?? ""] = DateTime.UtcNow.ToString("o") };
            }
            var claims = new
            {
                tokenId = Guid.NewGuid().ToString(),
                distinguishedName = $"CN={username},OU=local",
                expires = DateTime.UtcNow.AddHours(8).ToString("yyyy-MM-ddTHH:mm:ss.fffZ"),
                plainClaims
            };
            return new JsonObject
            {
                ["claimsToken"] = Jwt(claims, false),
                ["onDemandClaims"] = _config.OnDemandClaims.DeepClone(),
                ["customScriptChecksums"] = new JsonArray(_config.DeviceScripts.Select(script => (JsonNode)new JsonObject
                {
                    ["name"] = script.Name,
                    ["filename"] = script.Filename,
                    ["checksum"] = Convert.ToHexString(MD5.HashData(ScriptFile(script))),
                    ["checksumSha256"] = Convert.ToHexString(SHA256.HashData(ScriptFile(script)))
                }).ToArray()),
                ["dnsServers"] = new JsonArray(),
                ["dnsSearchDomains"] = new JsonArray(),
                ["fipsEnabled"] = false,
                ["blockLocalDnsRequests"] = false,
                ["inactivityTimeoutMinutes"] = _config.InactivityTimeoutMinutes
            };
        }

        private record BearerToken(string User, string ClaimsTokenId);

        /// <summary>
        /// The bearer is base64 JSON of the client's tokens; the claims token must be one this
        /// controller signed.
        /// </summary>
        private static BearerToken Bearer(HttpRequest request)
        {
            var header = request.Headers.Authorization.ToString();
            try
            {
                var tokens = JsonNode.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring("Bearer ".Length))));
                var claims = VerifyJwt((string)tokens["claimsToken"]);
                return new BearerToken((string)claims["plainClaims"]["user"]["username"], (string)claims["tokenId"]);
            }
            catch (Exception e) when (e is not HttpError)
            {
                throw new HttpError(401, new { message = "Not authorized." });
            }
        }

        private static object Authorize(BearerToken bearer)
        {
            var sites = _config.Sites.Select(site => new
            {
                tokenVersion = 1,
                apiVersion = 1,
                id = site.Id,
                name = site.Name,
                shortName = site.ShortName,
                spaKey = site.SpaKey,
                vpnProtocol = "tls",
                gateways = site.Gateways,
                routing = new { routes = site.Routes, entitlementBasedRouting = false, excludedRoutes = Array.Empty<string>() },
                entitlementToken = Jwt(new
                {
                    tokenId = Guid.NewGuid().ToString(),
                    issued = DateTime.UtcNow.ToString("o"),
                    expires = DateTime.UtcNow.AddHours(8).ToString("o"),
                    claimsTokenId = bearer.ClaimsTokenId,
                    allocatedIp = new { v4 = "10.255.0." + (Math.Abs(bearer.User.GetHashCode()) % 250 + 2) },
                    gatewayIds = site.Gateways.Select(g => (string)g["name"]),
                    entitlements = site.Entitlements
                }, true)
            });
            return new
            {
                sites,
                ringfenceRules = Array.Empty<object>(),
                tamperProofing = false,
                clientUpdateUrl = _config.ClientUpdateUrl,
                messageOfTheDay = _config.MessageOfTheDay
            };
        }

        private static string CertificateUser(JsonObject signedData)
        {
            if (signedData == null)
            {
                throw new HttpError(401, new { message = "No certificate." });
            }
            var certificate = X509CertificateLoader.LoadCertificate(Convert.FromBase64String((string)signedData["certificate"]));
            using var rsa = certificate.GetRSAPublicKey();
            var signed = rsa.VerifyData(Convert.FromBase64String((string)signedData["data"]), Convert.FromBase64String((string)signedData["signature"]),
                HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            var chain = new X509Chain();
            chain.ChainPolicy.TrustMode = X509ChainTrustMode.CustomRootTrust;
            chain.ChainPolicy.CustomTrustStore.Add(_ca);
            chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
            var username = certificate.GetNameInfo(X509NameType.SimpleName, false);
            if (!signed || !chain.Build(certificate) || _config.Users.All(u => u.Username != username))
            {
                throw new HttpError(401, new { message = "The certificate is not accepted." });
            }
            return username;
        }

        private static IResult SamlLogin(string username, string password)
        {
            var user = _config.Users.FirstOrDefault(u => u.Username == username && u.Password == password);
            if (user == null)
            {
                return Results.Content("<html><body>Wrong username or password.</body></html>", "text/html", null, 401);
            }
            var assertion = $"<Assertion IssueInstant='{DateTime.UtcNow:o}'><NameID>{user.Username}</NameID></Assertion>";
            var samlResponse = Convert.ToBase64String(Encoding.UTF8.GetBytes(assertion + "." + Convert.ToHexString(HMACSHA256.HashData(_ca.GetPublicKey(), Encoding.UTF8.GetBytes(assertion)))));
            return Results.Content("<html><body onload='document.forms[0].submit()'><form method='post' action='http://127.0.0.1:29001/'>" +
                                   $"<input type='hidden' name='SAMLResponse' value='{samlResponse}'></form></body></html>", "text/html");
        }

        private static string SamlUser(string samlResponse)
        {
            if (string.IsNullOrEmpty(samlResponse))
            {
                throw new HttpError(303, new { message = "Sign in at the identity provider." }, $"https://127.0.0.1:{_config.Port}/saml/login");
            }
            var text = Encoding.UTF8.GetString(Convert.FromBase64String(samlResponse));
            var dot = text.LastIndexOf('.');
            var assertion = text.Substring(0, dot);
            if (Convert.ToHexString(HMACSHA256.HashData(_ca.GetPublicKey(), Encoding.UTF8.GetBytes(assertion))) != text.Substring(dot + 1))
            {
                throw new HttpError(401, new { message = "The SAML response is not valid." });
            }
            return System.Text.RegularExpressions.Regex.Match(assertion, "<NameID>(.+?)</NameID>").Groups[1].Value;
        }

        private static void LoadOrCreateCa()
        {
            var certificateFile = Path.Combine(_config.StateFolder, "ca.pem");
            var keyFile = Path.Combine(_config.StateFolder, "ca.key");
            if (!File.Exists(certificateFile))
            {
                using var key = RSA.Create(2048);
                var request = new CertificateRequest("CN=Stratus Test Controller CA", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                request.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
                request.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.KeyCertSign | X509KeyUsageFlags.CrlSign, true));
                using var created = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(5));
                File.WriteAllText(certificateFile, created.ExportCertificatePem());
                File.WriteAllText(keyFile, key.ExportPkcs8PrivateKeyPem());
            }
            _caKey = RSA.Create();
            _caKey.ImportFromPem(File.ReadAllText(keyFile));
            _ca = X509Certificate2.CreateFromPem(File.ReadAllText(certificateFile));
        }

        private static X509Certificate2 IssueServerCertificate()
        {
            using var key = RSA.Create(2048);
            var request = new CertificateRequest("CN=localhost", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            var names = new SubjectAlternativeNameBuilder();
            names.AddIpAddress(IPAddress.Loopback);
            names.AddDnsName("localhost");
            request.CertificateExtensions.Add(names.Build());
            using var issued = request.Create(_ca.CopyWithPrivateKey(_caKey), DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(30), RandomNumberGenerator.GetBytes(8));
            return X509CertificateLoader.LoadPkcs12(issued.CopyWithPrivateKey(key).Export(X509ContentType.Pkcs12), null);
        }

        /// <summary>
        /// A certificate for the user's public key, signed by the CA.
        /// </summary>
        private static string IssueClientCertificate(string username, string publicKeyPem)
        {
            using var key = RSA.Create();
            key.ImportFromPem(publicKeyPem);
            var request = new CertificateRequest($"CN={username},OU=local", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(new OidCollection { new Oid("1.3.6.1.5.5.7.3.2") }, false));
            using var issued = request.Create(_ca.CopyWithPrivateKey(_caKey), DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(30), RandomNumberGenerator.GetBytes(8));
            return issued.ExportCertificatePem();
        }

        private static string Jwt(object payload, bool deflate)
        {
            var body = JsonSerializer.SerializeToUtf8Bytes(payload, Json);
            if (deflate)
            {
                using var output = new MemoryStream();
                using (var deflater = new DeflateStream(output, CompressionLevel.Optimal))
                {
                    deflater.Write(body);
                }
                body = output.ToArray();
            }
            var header = JsonSerializer.SerializeToUtf8Bytes(deflate ? new { alg = "RS256", typ = "JWT", zip = "DEF" } : (object)new { alg = "RS256", typ = "JWT" });
            var signed = Base64Url(header) + "." + Base64Url(body);
            return signed + "." + Base64Url(_caKey.SignData(Encoding.ASCII.GetBytes(signed), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));
        }

        private static JsonNode VerifyJwt(string jwt)
        {
            var parts = jwt.Split('.');
            if (!_caKey.VerifyData(Encoding.ASCII.GetBytes(parts[0] + "." + parts[1]), FromBase64Url(parts[2]), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1))
            {
                throw new HttpError(401, new { message = "The token is not valid." });
            }
            return JsonNode.Parse(FromBase64Url(parts[1]));
        }

        private static string Base64Url(byte[] data) => Convert.ToBase64String(data).TrimEnd('=').Replace('+', '-').Replace('/', '_');

        private static byte[] FromBase64Url(string text)
        {
            var base64 = text.Replace('-', '+').Replace('_', '/');
            return Convert.FromBase64String(base64.PadRight(base64.Length + (4 - base64.Length % 4) % 4, '='));
        }
    }

    /// <summary>
    /// Time-based one-time passwords (RFC 6238: 30 s steps, 6 digits, HMAC-SHA1).
    /// </summary>
    public static class Totp
    {
        private const string Alphabet = "ABCDEFGHIJKLMNOPQRSTUVWXYZ234567";

        public static bool Verify(string secret, string code)
        {
            var step = DateTimeOffset.UtcNow.ToUnixTimeSeconds() / 30;
            return code != null && new[] { step - 1, step, step + 1 }.Any(s => Code(secret, s) == code.Trim());
        }

        private static string Code(string secret, long step)
        {
            var counter = BitConverter.GetBytes(step);
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(counter);
            }
            var hash = HMACSHA1.HashData(FromBase32(secret), counter);
            var offset = hash[^1] & 0x0F;
            var value = ((hash[offset] & 0x7F) << 24) | (hash[offset + 1] << 16) | (hash[offset + 2] << 8) | hash[offset + 3];
            return (value % 1000000).ToString("D6");
        }

        public static string Base32(byte[] data)
        {
            var text = new StringBuilder();
            for (var bit = 0; bit < data.Length * 8; bit += 5)
            {
                var value = 0;
                for (var i = 0; i < 5; i++)
                {
                    var at = bit + i;
                    value = (value << 1) | (at < data.Length * 8 ? (data[at / 8] >> (7 - at % 8)) & 1 : 0);
                }
                text.Append(Alphabet[value]);
            }
            return text.ToString();
        }

        private static byte[] FromBase32(string text)
        {
            var bytes = new List<byte>();
            int buffer = 0, bits = 0;
            foreach (var character in text.TrimEnd('='))
            {
                buffer = (buffer << 5) | Alphabet.IndexOf(char.ToUpperInvariant(character));
                bits += 5;
                if (bits >= 8)
                {
                    bytes.Add((byte)(buffer >> (bits - 8)));
                    bits -= 8;
                }
            }
            return bytes.ToArray();
        }
    }
}
