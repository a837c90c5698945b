using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;
using Shared.Client.Logic.Components.Ui.ProviderActions;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic
{
    /// <summary>
    /// Handles an MFA response by copying the contract's PIN into the matching OtpAction through
    /// the user-action base.
    /// </summary>
    public class RespondMfaContractLogic : EmpowerUserActionContractLogic<RespondMfaContract, OtpAction>
    {

        public RespondMfaContractLogic(RespondMfaContract contract) : base(contract)
        {
        }

        protected override void SetActionData(RespondMfaContract contract, OtpAction action)
        {
            // The PIN is assigned as received, with no length or format check.
            action.Otp = contract.Pin;
        }
    }
}
