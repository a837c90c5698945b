/*
 * Serializable record naming a site and a gateway; every instance carries the same fixed id value,
 * so only site-id and gw-id tell instances apart.
 */
using System.Runtime.Serialization;

namespace Shared.Client.Logic.Components.Gateway.Types
{
    [DataContract]
    public class DisconnectedGateway
    {
        [DataMember(Name = "id")]
        public readonly string ConfigId;

        [DataMember(Name = "site-id")]
        public readonly string SiteId;

        [DataMember(Name = "gw-id")]
        public readonly string GatewayId;

        public DisconnectedGateway(string siteId, string gatewayId)
        {
            ConfigId = "staticid";
            SiteId = siteId;
            GatewayId = gatewayId;
        }
    }
}
