/*
 * Turns one entitlement token into a Site. It copies the site's names, routes and gateways and the
 * token's allocated addresses, and attaches the given SPA configuration. Missing route lists
 * become empty lists. Each gateway becomes a Gateway whose protocol is the lower-cased name of its
 * VpnProtocol value.
 */
using System.Collections.Generic;
using System.Linq;
using Shared.Client.Logic.Components.Gateway.Types;
using Shared.Client.Logic.Components.Sites.Types;
using Shared.Client.Spa;
using Shared.Client.Tokens;

namespace Shared.Client.Logic.Provider
{
    public static class SiteParser
    {
        public static Site CreateSite(EntitlementToken entitlementToken, SpaConfigWithMode spaConfigWithMode)
        {
            var name = entitlementToken.SiteInfo.Name;
            var shortName = entitlementToken.SiteInfo.ShortName;

            // Null route and excluded-route lists become empty lists, but Gateways is not checked
            // and must be non-null.
            var routes = entitlementToken.SiteInfo.Routes ?? new List<string>();

            var excludedRoutes = entitlementToken.SiteInfo.ExcludedRoutes ?? new List<string>();

            var allocatedIpv4 = entitlementToken.TokenInfo.AllocatedIpv4;

            var allocatedIpv6 = entitlementToken.TokenInfo.AllocatedIpv6;
            var gateways = entitlementToken.SiteInfo.Gateways.Select(gatewayInfo =>
                                                                             new Components.Gateway.Types.Gateway(gatewayInfo.Name,
                                                                                                       gatewayInfo.VpndUrl,
                                                                                                       gatewayInfo.VpnProtocol.ToString().ToLower(),
                                                                                                       gatewayInfo.Weight)).ToList();
            return new Site(name, shortName, allocatedIpv4, allocatedIpv6, gateways, 
                            entitlementToken.SiteInfo.EntitlementBasedRouting, routes, excludedRoutes, spaConfigWithMode);
        }
    }
}
