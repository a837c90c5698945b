/*
 * Passes the autoStart flag from the request to the action center and replies with a plain true
 * result.
 */
using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;
using Shared.Client.App.Connection.LiveApps.Empower.JsonRpc;
using Shared.Client.Logic.Components.Ui.ProviderActions.Types;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic
{
    public class SetAutoStartContractLogic : EmpowerContractLogic<SetAutoStartContract>
    {
        public SetAutoStartContractLogic(SetAutoStartContract contract) : base(contract)
        {
        }

        protected override EmpowerJsonRpcResult Process(SetAutoStartContract contract, IViewAction viewAction, EmpowerActionCenter empowerActionCenter)
        {
            empowerActionCenter.RespondToAutoStart(contract.AutoStart);

            // Like the auto-SAML handler, this replies with CreateResult(true) rather than
            // GeneralSuccess.
            return EmpowerJsonRpcResult.CreateResult(true);
        }
    }
}
