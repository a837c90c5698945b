/*
 * Converts a site configuration into the VPN deployment model, and turns one site's connection
 * result into a status record. ConvertToSiteConfig maps every site, and each site's gateways, into
 * VpnSite and VpnGateway objects. It passes DNS servers, search domains and controllers through
 * unchanged. ConvertToSiteStatus works the other way: it maps a site state enum to a status word
 * and an SSL error code to a driver error number.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Shared.Client.Logic.Components.Gateway.Types;
using Shared.Client.Logic.Components.Sites.Types;
using Shared.Client.Logic.Provider.Interfaces;
using Shared.Openssl;

namespace Shared.Vpn
{
    public static class SiteConfigToDeploy
    {
        public static VpnDeployment ConvertToSiteConfig(SiteConfig siteConfig)
        {
            return new VpnDeployment(
                siteConfig.Sites.Select(ConvertToAndroidSite).ToList(),
                siteConfig.DnsServers,
                siteConfig.DnsSearchDomains,
                siteConfig.Controllers);
        }

        private static VpnSite ConvertToAndroidSite(Site site)
        {
            // A gateway whose address fails to parse becomes a null entry in this list, so the
            // list keeps one slot per configured gateway.
            var gateways = site.Gateways.Select(ConvertToAndroidGateway).ToList();
            return new VpnSite(
                site.Id,
                site.AllocatedIpv4,
                site.AllocatedIpv6,
                site.Routes,
                gateways,
                site.ExcludedRoutes,
                site.SpaConfigWithMode,
                site.EntitlementBasedRouting);
        }

        private static VpnGateway ConvertToAndroidGateway(Gateway gateway)
        {
            // The scheme is prefixed so Uri can split host and port. An address given as host:443
            // yields port 443, and one without a port gets the http default of 80.
            var uri = "http://" + gateway.Address;
            if (!Uri.IsWellFormedUriString(uri, UriKind.Absolute))
            {
                return null;
            }
            var gatewayUri = new Uri(uri);

            return new VpnGateway(gateway.Id, gatewayUri.Host, gatewayUri.Port, gateway.Protocol, gateway.Weight);
        }

        public static Dictionary<string, SiteStatus> ConvertToSiteStatus(string siteName, string gatewayName, string gwhost, string gwip, VpnSiteStatus status, SslErrorCode error, int protocolVersion)
        {
            var siteStatus = new SiteStatus{
                GatewayName = gatewayName,
                Host = gwhost,
                Ip = gwip,
                Status = ConvertToSiteState(status),
                ErrorCode = (int) VpnDriverErrorFromSslErrorCode(error),
                ProtocolVersion = protocolVersion,
            };
            // The result holds exactly one entry, keyed by site name.
            var result = new Dictionary<string, SiteStatus>();
            result.Add(siteName, siteStatus);
            return result;
        }

        private static string ConvertToSiteState(VpnSiteStatus status)
        {
            switch (status)
            {
                case VpnSiteStatus.Connected:
                    return "connected";
                case VpnSiteStatus.Up:
                    return "up";
                // Any other status value reports as disconnected.
                default:
                    return "disconnected";
            }
        }

        private static VpnDriverError VpnDriverErrorFromSslErrorCode(SslErrorCode error)
        {
            switch(error)
            {
            case SslErrorCode.NO_ERROR:
                return VpnDriverError.None;
            case SslErrorCode.ERR_CONNECT_CA_CERT_ERROR:
            case SslErrorCode.ERR_CONNECT_NAME_ERROR:
                return VpnDriverError.BadServerCertificate;
            case SslErrorCode.ERR_CONNECT_DECODE_ERROR:
            case SslErrorCode.ERR_CONNECT_CLIENT_CERT_ERROR:
                return VpnDriverError.BadCertificate;
            // Generic, SSL and timeout failures share the Unknown result with every code not
            // listed.
            case SslErrorCode.ERR_CONNECT_GENERIC_ERROR:
            case SslErrorCode.ERR_CONNECT_SSL_ERROR:
            case SslErrorCode.ERR_CONNECT_TIMEOUT_ERROR:
            default:
                return VpnDriverError.Unknown;
            }
        }
    }
}
