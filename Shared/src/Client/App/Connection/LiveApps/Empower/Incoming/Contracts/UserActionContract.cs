/*
 * Base payload that identifies a user action by id, JSON key "id". The response contracts extend
 * it.
 */
using System.Runtime.Serialization;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts
{
    [DataContract]
    public class UserActionContract
    {
        [DataMember(Name = "id")]
        public string Id;
    }
}
