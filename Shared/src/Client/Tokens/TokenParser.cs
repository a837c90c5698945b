using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using Shared.Client.Logic.Components.Controller.Contracts;
using Shared.Utility.Json;

namespace Shared.Client.Tokens
{
    /// <summary>
    /// Reads the controller's tokens (JWTs: base64url header and payload; a "zip":"DEF" header
    /// means the payload is raw-deflated) and writes the client's unsigned claims token.
    /// </summary>
    public static class TokenParser
    {
        public static ClaimsToken ParseClaimsToken(string jwt)
        {
            return new ClaimsToken(jwt, ParsePayload<ClaimsTokenContract>(jwt));
        }

        public static AuthorizationData ParseAuthorizationData(AuthorizationResponseContract response)
        {
            var tokens = (response.Sites ?? Enumerable.Empty<SiteInfoContract>()).Select(ParseEntitlementToken).ToList();
            return new AuthorizationData
            {
                Tokens = tokens,
                SiteEntitlements = tokens.Select(token => token.SiteEntitlements).ToList(),
                RingfenceRules = response.RingfenceRules,
                TamperProofing = response.TamperProofing,
                ClientUpdateUrl = response.ClientUpdateUrl,
                MessageOfTheDay = response.MessageOfTheDay
            };
        }

        /// <summary>
        /// An unsigned JWT of the claims; null when there are none.
        /// </summary>
        public static string CreateUntrustedClaimsToken(UntrustedClaimsToken token)
        {
            if (token == null)
            {
                return null;
            }
            return Base64UrlEncode(Serializer.ToJson(new JwtHeaderContract { Algorithm = "none", Type = "JWT" })) + "." +
                   Base64UrlEncode(Serializer.ToJson(token.Plain)) + ".";
        }

        private static EntitlementToken ParseEntitlementToken(SiteInfoContract site)
        {
            var contract = ParsePayload<EntitlementTokenContract>(site.EntitlementToken);
            var handshake = string.Equals(site.VpnProtocol, "dtls", StringComparison.OrdinalIgnoreCase) ? ConnectionHandshake.Dtls : ConnectionHandshake.Tls;
            return new EntitlementToken
            {
                Raw = site.EntitlementToken,
                TokenInfo = new EntitlementToken.TokenInformation
                {
                    TokenId = contract.TokenId,
                    AllocatedIpv4 = contract.AllocatedIp?.V4,
                    AllocatedIpv6 = contract.AllocatedIp?.V6
                },
                SiteInfo = new EntitlementToken.SiteInformation
                {
                    Id = site.SiteId,
                    Name = site.SiteName,
                    ShortName = site.ShortName,
                    SpaKey = site.SpaKey,
                    ApiVersion = site.ApiVersion,
                    Gateways = (site.Gateways ?? Enumerable.Empty<GatewayContract>()).Select(gateway => new EntitlementToken.GatewayInformation
                    {
                        Name = gateway.Name,
                        VpndUrl = gateway.Host,
                        ControlChannelUrl = new Uri("https://" + gateway.Host),
                        VpnProtocol = handshake,
                        Weight = gateway.Weight
                    }).ToList(),
                    Routes = site.Routing?.Routes ?? new System.Collections.Generic.List<string>(),
                    ExcludedRoutes = site.Routing?.ExcludedRoutes ?? new System.Collections.Generic.List<string>(),
                    EntitlementBasedRouting = site.Routing?.EntitlementBasedRouting ?? false
                },
                SiteEntitlements = new SiteEntitlements
                {
                    Name = site.SiteName,
                    Entitlements = contract.Entitlements ?? new System.Collections.Generic.List<EntitlementContract>()
                }
            };
        }

        public static T ParsePayload<T>(string jwt)
        {
            var parts = jwt?.Split('.');
            if (parts == null || parts.Length < 2)
            {
                throw new FormatException("The token is not a JWT.");
            }
            var header = Serializer.ToObject<JwtHeaderContract>(Encoding.UTF8.GetString(Base64UrlDecode(parts[0])));
            var payload = Base64UrlDecode(parts[1]);
            if (header.Zip == Zip.DEF)
            {
                using (var inflater = new DeflateStream(new MemoryStream(payload), CompressionMode.Decompress))
                using (var inflated = new MemoryStream())
                {
                    inflater.CopyTo(inflated);
                    payload = inflated.ToArray();
                }
            }
            return Serializer.ToObject<T>(Encoding.UTF8.GetString(payload));
        }

        private static string Base64UrlEncode(string text)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(text)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }

        internal static byte[] Base64UrlDecode(string text)
        {
            var base64 = text.Replace('-', '+').Replace('_', '/');
            return Convert.FromBase64String(base64.PadRight(base64.Length + (4 - base64.Length % 4) % 4, '='));
        }
    }
}
