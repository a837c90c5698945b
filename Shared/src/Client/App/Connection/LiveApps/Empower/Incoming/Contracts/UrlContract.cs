/*
 * Payload carrying a URL string under JSON key "url".
 */
using System.Runtime.Serialization;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts
{
    [DataContract]
    public class UrlContract
    {
        [DataMember(Name = "url")]
        public string Url;
    }
}
