/*
 * Handles a set-locale request by passing the contract's Locale to RespondToSetLocale and
 * answering GeneralSuccess; the viewAction argument is not used, and exceptions propagate out of
 * Process.
 */
using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;
using Shared.Client.App.Connection.LiveApps.Empower.JsonRpc;
using Shared.Client.Logic.Components.Ui.ProviderActions.Types;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic
{
    public class SetLocaleContractLogic : EmpowerContractLogic<SetLocaleContract>
    {
        public SetLocaleContractLogic(SetLocaleContract contract) : base(contract)
        {
        }

        protected override EmpowerJsonRpcResult Process(SetLocaleContract contract,
            IViewAction viewAction,
            EmpowerActionCenter empowerActionCenter)
        {
            empowerActionCenter.RespondToSetLocale(contract.Locale);
            return EmpowerJsonRpcReturnCodes.GeneralSuccess;
        }
    }
}
