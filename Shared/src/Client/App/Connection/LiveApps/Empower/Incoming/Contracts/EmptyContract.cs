/*
 * Field-less payload shared by parameterless requests such as cancel login and the MFA steps.
 */
using System.Runtime.Serialization;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts
{
    [DataContract]
    public class EmptyContract
    {
    }
}
