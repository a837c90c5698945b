/*
 * SAML login payload that adds nothing to LoginContract.
 */
using System.Runtime.Serialization;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts
{
    [DataContract]
    public class LoginSamlContract : LoginContract
    {
    }
}
