/*
 * Payload for app-triggered requests, carrying the id read from JSON key "id".
 */
using System.Runtime.Serialization;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts
{
    [DataContract]
    public class AppTriggeredContract
    {
        [DataMember(Name = "id")]
        public string Id;
    }
}
