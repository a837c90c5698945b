using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;
using Shared.Client.Logic.Components.Ui.ProviderActions;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic
{
    /// <summary>
    /// Handles a renew-credentials response by copying the contract's password onto the matching
    /// RenewCredentialsAction through the user-action base.
    /// </summary>
    public class RespondRenewCredentialsContractLogic : EmpowerUserActionContractLogic<RespondCredentialsContract, RenewCredentialsAction>
    {
        public RespondRenewCredentialsContractLogic(RespondCredentialsContract contract) : base(contract)
        {
        }

        protected override void SetActionData(RespondCredentialsContract contract, RenewCredentialsAction action)
        {
            // Only the password field is set. The action is found by the inherited id.
            action.Password = contract.Password;
        }
    }
}
