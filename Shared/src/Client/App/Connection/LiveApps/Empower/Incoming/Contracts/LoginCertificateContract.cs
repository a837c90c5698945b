/*
 * Certificate login payload that adds a thumbprint, JSON key "thumbprint", to LoginContract.
 */
using System.Runtime.Serialization;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts
{
    [DataContract]
    public class LoginCertificateContract : LoginContract
    {
        [DataMember(Name = "thumbprint")]
        public string Thumbprint;
    }
}
