/*
 * Id-only response payload used by the default user-action handlers.
 */
using System.Runtime.Serialization;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts
{
    [DataContract]
    public class RespondGenericContract : UserActionContract
    {
    }
}
