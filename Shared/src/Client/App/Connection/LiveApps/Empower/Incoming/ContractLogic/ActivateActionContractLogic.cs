/*
 * Handles a request to activate a user action. The contract's id goes to the action center, and
 * the reply is the general success code.
 */
using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;
using Shared.Client.App.Connection.LiveApps.Empower.JsonRpc;
using Shared.Client.Logic.Components.Ui.ProviderActions.Types;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic
{
    public class ActivateActionContractLogic : EmpowerContractLogic<UserActionContract>
    {
        public ActivateActionContractLogic(UserActionContract contract) : base(contract)
        {
        }

        protected override EmpowerJsonRpcResult Process(UserActionContract contract, IViewAction viewAction, EmpowerActionCenter empowerActionCenter)
        {
            // The id is not checked here. Success is returned as soon as this call returns.
            empowerActionCenter.ActivateAction(contract.Id);

            return EmpowerJsonRpcReturnCodes.GeneralSuccess;
        }
    }
}
