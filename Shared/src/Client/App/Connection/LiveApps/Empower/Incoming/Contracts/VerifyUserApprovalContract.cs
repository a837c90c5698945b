/*
 * Field-less payload type for a user approval verification request.
 */
using System.Runtime.Serialization;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts
{
    [DataContract]
    public class VerifyUserApprovalContract
    {
    }
}
