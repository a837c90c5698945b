/*
 * Credentials login payload. It maps JSON keys username, password, rememberMe and
 * useStoredCredentials onto fields the credentials login handler copies onto its action.
 */
using System.Runtime.Serialization;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts
{
    [DataContract]
    public class LoginCredentialsContract : LoginContract
    {
        [DataMember(Name = "username")]
        public string Username;
        [DataMember(Name = "password")]
        public string Password;
        [DataMember(Name = "rememberMe")]
        public bool RememberMe;
        [DataMember(Name = "useStoredCredentials")]
        public bool UseStoredCredentials;
    }
}
