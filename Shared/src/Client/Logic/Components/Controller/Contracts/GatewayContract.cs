/*
 * Describes one gateway of a site by name and host, with an integer Weight. SiteInfoContract lists
 * these.
 */
using System.Runtime.Serialization;

namespace Shared.Client.Logic.Components.Controller.Contracts
{
    [DataContract]
    public class GatewayContract
    {
        [DataMember(Name = "name")]
        public string Name { get; set; }
        [DataMember(Name = "host")]
        public string Host { get; set; }
        [DataMember(Name = "weight")]
        public int Weight { get; set; }

    }
}
