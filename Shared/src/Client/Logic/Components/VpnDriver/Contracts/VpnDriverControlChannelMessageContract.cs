using System.Runtime.Serialization;

namespace Shared.Client.Logic.Components.VpnDriver.Contracts
{
    /// <summary>
    /// One control channel message between the client and a site's gateway, carried by the driver.
    /// </summary>
    [DataContract]
    public class VpnDriverControlChannelMessageContract
    {
        [DataMember(Name = "site-id")]
        public string SiteId { get; set; }

        [DataMember(Name = "message")]
        public object Message { get; set; }
    }
}
