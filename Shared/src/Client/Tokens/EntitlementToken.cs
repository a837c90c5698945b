using System;
using System.Collections.Generic;

namespace Shared.Client.Tokens
{
    /// <summary>
    /// A site's entitlement token as the controller issued it (Raw), with what the client reads
    /// from it and from the site information beside it.
    /// </summary>
    public class EntitlementToken
    {
        public string Raw { get; set; }
        public TokenInformation TokenInfo { get; set; }
        public SiteInformation SiteInfo { get; set; }
        public SiteEntitlements SiteEntitlements { get; set; }

        public class TokenInformation
        {
            public string TokenId { get; set; }
            public string AllocatedIpv4 { get; set; }
            public string AllocatedIpv6 { get; set; }
        }

        public class SiteInformation
        {
            public string Id { get; set; }
            public string Name { get; set; }
            public string ShortName { get; set; }
            public string SpaKey { get; set; }
            public int ApiVersion { get; set; }
            public List<GatewayInformation> Gateways { get; set; } = new List<GatewayInformation>();
            public List<string> Routes { get; set; } = new List<string>();
            public List<string> ExcludedRoutes { get; set; } = new List<string>();
            public bool EntitlementBasedRouting { get; set; }
        }

        public class GatewayInformation
        {
            public string Name { get; set; }
            /// <summary>host:port of the gateway's tunnel.</summary>
            public string VpndUrl { get; set; }
            public Uri ControlChannelUrl { get; set; }
            public ConnectionHandshake VpnProtocol { get; set; }
            public int Weight { get; set; }
        }

        public override string ToString() => $"{SiteInfo?.Name} ({TokenInfo?.TokenId})";
    }
}
