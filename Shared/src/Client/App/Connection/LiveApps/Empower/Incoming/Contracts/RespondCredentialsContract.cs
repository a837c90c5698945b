/*
 * Response payload that adds a password, JSON key "password", to the action id from
 * UserActionContract.
 */
using System.Runtime.Serialization;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts
{
    [DataContract]
    public class RespondCredentialsContract : UserActionContract
    {
        [DataMember(Name = "password")]
        public string Password;
    }
}
