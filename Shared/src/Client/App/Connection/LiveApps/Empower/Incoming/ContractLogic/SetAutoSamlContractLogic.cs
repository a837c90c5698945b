/*
 * Passes the autoSaml flag from the request to the action center and replies with a plain true
 * result.
 */
using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;
using Shared.Client.App.Connection.LiveApps.Empower.JsonRpc;
using Shared.Client.Logic.Components.Ui.ProviderActions.Types;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic
{
    public class SetAutoSamlContractLogic : EmpowerContractLogic<SetAutoSamlContract>
    {
        public SetAutoSamlContractLogic(SetAutoSamlContract contract) : base(contract)
        {
        }

        protected override EmpowerJsonRpcResult Process(SetAutoSamlContract contract, IViewAction viewAction, EmpowerActionCenter empowerActionCenter)
        {
            empowerActionCenter.RespondToAutoSaml(contract.AutoSaml);

            // The reply is a result of true, not the GeneralSuccess code used by most handlers
            // here.
            return EmpowerJsonRpcResult.CreateResult(true);
        }
    }
}
