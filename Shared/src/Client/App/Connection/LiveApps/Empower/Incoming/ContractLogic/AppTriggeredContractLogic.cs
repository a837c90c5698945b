/*
 * Answers an app-triggered request by passing the contract's id to the action center. The reply is
 * general success, or an error result with the exception's message if the call throws.
 */
using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;
using Shared.Client.App.Connection.LiveApps.Empower.JsonRpc;
using Shared.Client.Logic.Components.Ui.ProviderActions.Types;
using System;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic
{
    public class AppTriggeredContractLogic : EmpowerContractLogic<AppTriggeredContract>
    {
        public AppTriggeredContractLogic(AppTriggeredContract contract) : base(contract)
        {
        }

        protected override EmpowerJsonRpcResult Process(AppTriggeredContract contract, IViewAction viewAction, EmpowerActionCenter empowerActionCenter)
        {
            try
            {
                // The id is passed on as received, with no check for null or empty.
                empowerActionCenter.RespondToAppTriggered(contract.Id);

                return EmpowerJsonRpcReturnCodes.GeneralSuccess;
            }
            catch (Exception e)
            {
                // Any exception from the response call ends here. Its message becomes the error
                // text instead of propagating.
                return EmpowerJsonRpcResult.CreateErrorWithCustomMessage(e.Message);
            }
        }
    }
}
