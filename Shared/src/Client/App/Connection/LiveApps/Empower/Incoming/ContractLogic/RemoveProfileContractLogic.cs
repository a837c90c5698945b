/*
 * Removes a named profile through the action center's setup logic. This happens only while the
 * center's current view action is a login action.
 */
using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;
using Shared.Client.App.Connection.LiveApps.Empower.JsonRpc;
using Shared.Client.Logic.Components.Ui.ProviderActions;
using Shared.Client.Logic.Components.Ui.ProviderActions.Types;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic
{
    public class RemoveProfileContractLogic : EmpowerContractLogic<SetProfileContract>
    {
        public RemoveProfileContractLogic(SetProfileContract contract) : base(contract)
        {
        }

        protected override EmpowerJsonRpcResult Process(SetProfileContract contract, IViewAction viewAction, EmpowerActionCenter empowerActionCenter)
        {
            // The action center's own ViewAction is tested, not the viewAction parameter. When it
            // is not an ILoginAction, nothing is removed and success is still returned.
            if (empowerActionCenter.ViewAction is ILoginAction loginAction)
                empowerActionCenter.SetupLogic.RemoveProfile(contract.Profile, loginAction).GetResult();

            return EmpowerJsonRpcReturnCodes.GeneralSuccess;
        }
    }
}
