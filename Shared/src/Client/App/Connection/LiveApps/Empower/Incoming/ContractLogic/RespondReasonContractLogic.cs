using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;
using Shared.Client.Logic.Components.Ui.ProviderActions;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic
{
    /// <summary>
    /// Handles a reason response by copying the contract's reason text onto the matching
    /// ReasonAction through the user-action base.
    /// </summary>
    public class RespondReasonContractLogic : EmpowerUserActionContractLogic<RespondReasonContract, ReasonAction>
    {
        public RespondReasonContractLogic(RespondReasonContract contract) : base(contract)
        {
        }

        protected override void SetActionData(RespondReasonContract contract, ReasonAction action)
        {
            // The reason is stored as received, null or empty included.
            action.Reason = contract.Reason;
        }
    }
}
