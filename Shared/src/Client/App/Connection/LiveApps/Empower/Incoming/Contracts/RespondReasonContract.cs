/*
 * Response payload that adds the reason text, JSON key "reason", to the action id.
 */
using System.Runtime.Serialization;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts
{
    [DataContract]
    public class RespondReasonContract : UserActionContract
    {
        [DataMember(Name = "reason")]
        public string Reason;
    }
}
