/*
 * Re-runs a push MFA action. The action is deactivated and reactivated by id, then submitted, and
 * the result of waiting for that submission becomes the reply.
 */
using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;
using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Utilities;
using Shared.Client.App.Connection.LiveApps.Empower.JsonRpc;
using Shared.Client.Logic.Components.Ui.ProviderActions.Types;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic
{
    public class RespondMfaPushContractLogic : EmpowerContractLogic<UserActionContract>
    {
        public RespondMfaPushContractLogic(UserActionContract contract) : base(contract)
        {
        }

        protected override EmpowerJsonRpcResult Process(UserActionContract contract, IViewAction viewAction, EmpowerActionCenter empowerActionCenter)
        {
            // Deactivate runs before activate, so the action is reactivated before it is
            // submitted.
            empowerActionCenter.DeactivateAction(contract.Id);
            empowerActionCenter.ActivateAction(contract.Id);

            // If GetAction returns null, the helper's type check fails and the reply is the
            // internal error code. The returned bool is ignored; only processResult is used.
            EmpowerUserActionUtilities.ProcessActionSubmit(empowerActionCenter.GetAction(contract.Id), out var processResult);
            return processResult;
        }
    }
}
