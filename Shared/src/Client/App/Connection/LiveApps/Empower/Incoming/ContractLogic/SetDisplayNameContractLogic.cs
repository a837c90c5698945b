/*
 * Handles a set-display-name request: passes the contract's Name to SetupLogic.SetDisplayName and
 * answers GeneralSuccess. An ErrorMessageException becomes an error result with code -10 and the
 * exception message, while other exceptions propagate out of Process.
 */
using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;
using Shared.Client.App.Connection.LiveApps.Empower.JsonRpc;
using Shared.Client.Logic.Components.Ui.ProviderActions.Types;
using Shared.Client.Logic.Exceptions;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic
{
    public class SetDisplayNameContractLogic : EmpowerContractLogic<SetDisplayNameContract>
    {
        public SetDisplayNameContractLogic(SetDisplayNameContract contract) : base(contract)
        {
        }

        protected override EmpowerJsonRpcResult Process(SetDisplayNameContract contract, IViewAction viewAction, EmpowerActionCenter empowerActionCenter)
        {
            try
            {
                empowerActionCenter.SetupLogic.SetDisplayName(contract.Name);
                return EmpowerJsonRpcReturnCodes.GeneralSuccess;
            }
            catch (ErrorMessageException e)
            {
                return EmpowerJsonRpcResult.CreateError(-10, e.Message);
            }
        }
    }
}
