/*
 * Response payload that adds the MFA PIN, JSON key "pin", to the action id.
 */
using System.Runtime.Serialization;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts
{
    [DataContract]
    public class RespondMfaContract : UserActionContract
    {
        [DataMember(Name = "pin")]
        public string Pin;
    }
}
