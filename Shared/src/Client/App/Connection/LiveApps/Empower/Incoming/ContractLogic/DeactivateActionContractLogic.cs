/*
 * Handles a request to deactivate a user action. The contract's id goes to the action center, and
 * the reply is the general success code.
 */
using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;
using Shared.Client.App.Connection.LiveApps.Empower.JsonRpc;
using Shared.Client.Logic.Components.Ui.ProviderActions.Types;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic
{
    public class DeactivateActionContractLogic : EmpowerContractLogic<UserActionContract>
    {
        public DeactivateActionContractLogic(UserActionContract contract) : base(contract)
        {
        }

        protected override EmpowerJsonRpcResult Process(UserActionContract contract, IViewAction viewAction, EmpowerActionCenter empowerActionCenter)
        {
            // No lookup or type check is made on the id before it is passed on.
            empowerActionCenter.DeactivateAction(contract.Id);

            return EmpowerJsonRpcReturnCodes.GeneralSuccess;
        }
    }
}
