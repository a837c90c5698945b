/*
 * Payload naming a profile, JSON key "profile", used by the remove-profile handler.
 */
using System.Runtime.Serialization;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts
{
    [DataContract]
    public class SetProfileContract
    {
        [DataMember(Name = "profile")]
        public string Profile;
    }
}
