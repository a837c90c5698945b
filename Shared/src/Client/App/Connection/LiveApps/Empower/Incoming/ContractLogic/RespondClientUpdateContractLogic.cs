/*
 * Passes a client-update response, identified by its action id, to the action center and replies
 * with general success.
 */
using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;
using Shared.Client.App.Connection.LiveApps.Empower.JsonRpc;
using Shared.Client.Logic.Components.Ui.ProviderActions.Types;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic
{
    public class RespondClientUpdateContractLogic : EmpowerContractLogic<RespondGenericContract>
    {
        public RespondClientUpdateContractLogic(RespondGenericContract contract) : base(contract)
        {
        }

        protected override EmpowerJsonRpcResult Process(RespondGenericContract contract, IViewAction viewAction, EmpowerActionCenter empowerActionCenter)
        {
            // The id is passed on unchecked, and no lookup result affects the reply.
            empowerActionCenter.RespondToClientUpdate(contract.Id);

            return EmpowerJsonRpcReturnCodes.GeneralSuccess;
        }
    }
}
