/*
 * Empty base type shared by the certificate, credentials and SAML login payloads.
 */
using System.Runtime.Serialization;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts
{
    [DataContract]
    public class LoginContract
    {
    }
}
