/*
 * Onboarding MFA code payload, holding the PIN from JSON key "pin".
 */
using System.Runtime.Serialization;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts
{
    [DataContract]
    public class LoginMfaCodeContract
    {
        [DataMember(Name = "pin")]
        public string Pin;
    }
}
