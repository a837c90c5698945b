using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic
{
    /// <summary>
    /// Binds the FIDO2 MFA response to the default user-action handling, which needs only an action
    /// id.
    /// </summary>
    public class RespondMfaFido2ContractLogic : EmpowerDefaultUserActionContractLogic
    {
        public RespondMfaFido2ContractLogic(RespondGenericContract contract) : base(contract)
        {
        }
    }
}
