/*
 * Handles an enter-password response: the password from the contract is written onto the matching
 * EnterPasswordCredentialsAction by the user-action base.
 */
using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;
using Shared.Client.Logic.Components.Ui.ProviderActions;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic
{
    public class RespondEnterPasswordContractLogic : EmpowerUserActionContractLogic<RespondCredentialsContract, EnterPasswordCredentialsAction>
    {
        public RespondEnterPasswordContractLogic(RespondCredentialsContract contract) : base(contract)
        {
        }

        protected override void SetActionData(RespondCredentialsContract contract, EnterPasswordCredentialsAction action)
        {
            // Only the password is copied. The action is found by the id inherited from
            // UserActionContract.
            action.Password = contract.Password;
        }
    }
}
