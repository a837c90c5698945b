/*
 * Describes one site: token and API versions, identity, the SPA key, the VPN protocol, its
 * gateways, its routing and its entitlement token string.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Shared.Client.Logic.Components.Controller.Contracts
{
    [DataContract]
    public class SiteInfoContract
    {
        [DataMember(Name = "tokenVersion")]
        public int TokenVersion { get; set; }
        [DataMember(Name = "apiVersion")]
        public int ApiVersion { get; set; }
        /// <summary>
        /// The wire names "id" and "name" map to SiteId and SiteName.
        /// </summary>
        [DataMember(Name = "id")]
        public string SiteId { get; set; }
        [DataMember(Name = "name")]
        public string SiteName { get; set; }
        [DataMember(Name = "shortName")]
        public string ShortName { get; set; }
        [DataMember(Name = "spaKey")]
        public string SpaKey { get; set; }
        [DataMember(Name = "vpnProtocol")]
        public string VpnProtocol { get; set; }
        [DataMember(Name = "gateways")]
        public List<GatewayContract> Gateways { get; set; }
        [DataMember(Name = "routing")]
        public RoutingContract Routing { get; set; }
        /// <summary>
        /// The entitlement token stays a raw string here.
        /// </summary>
        [DataMember(Name = "entitlementToken")]
        public string EntitlementToken { get; set; }
    }
}
