/*
 * Handles a verify-user-approval request by calling SetupLogic.AcceptUserApproval and blocking on
 * its result before answering GeneralSuccess; neither the contract nor the viewAction is read, and
 * exceptions propagate out of Process.
 */
using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;
using Shared.Client.App.Connection.LiveApps.Empower.JsonRpc;
using Shared.Client.Logic.Components.Ui.ProviderActions.Types;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic
{
    public class VerifyUserApprovalContractLogic : EmpowerContractLogic<VerifyUserApprovalContract>
    {
        public VerifyUserApprovalContractLogic(VerifyUserApprovalContract contract) : base(contract)
        {
        }
        protected override EmpowerJsonRpcResult Process(VerifyUserApprovalContract contract,
            IViewAction viewAction,
            EmpowerActionCenter empowerActionCenter)
        {
            empowerActionCenter.SetupLogic.AcceptUserApproval().GetResult();

            return EmpowerJsonRpcReturnCodes.GeneralSuccess;
        }
    }
}
