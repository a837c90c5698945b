/*
 * Handles a profile selection only when the action center's current ViewAction is a login action:
 * it cleans up, then sets the chosen profile on that login action and blocks until that is done.
 * The viewAction argument is ignored, and the answer is GeneralSuccess whether or not anything
 * ran.
 */
using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;
using Shared.Client.App.Connection.LiveApps.Empower.JsonRpc;
using Shared.Client.Logic.Components.Ui.ProviderActions;
using Shared.Client.Logic.Components.Ui.ProviderActions.Types;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic
{
    public class SetProfileContractLogic : EmpowerContractLogic<SetProfileContract>
    {
        public SetProfileContractLogic(SetProfileContract contract) : base(contract)
        {
        }
        protected override EmpowerJsonRpcResult Process(SetProfileContract contract,
            IViewAction viewAction,
            EmpowerActionCenter empowerActionCenter)
        {
            if (empowerActionCenter.ViewAction is ILoginAction loginAction)
            {
                // Cleanup before attempting any new Login
                empowerActionCenter.CleanUp();

                empowerActionCenter.SetupLogic.SetProfile(contract.Profile, loginAction).GetResult();
            }

            return EmpowerJsonRpcReturnCodes.GeneralSuccess;
        }
    }
}
