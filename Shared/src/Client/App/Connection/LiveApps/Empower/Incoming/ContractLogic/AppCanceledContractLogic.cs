/*
 * Answers an app-canceled request by asking the action center to respond to it. The reply is
 * general success, or an error result carrying the exception's message if that call throws.
 */
using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;
using Shared.Client.App.Connection.LiveApps.Empower.JsonRpc;
using Shared.Client.Logic.Components.Ui.ProviderActions.Types;
using System;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic
{
    public class AppCanceledContractLogic : EmpowerContractLogic<AppCanceledContract>
    {
        public AppCanceledContractLogic(AppCanceledContract contract) : base(contract)
        {
        }

        /// <summary>
        /// AppCanceledContract has no fields, so nothing is read from the contract or the view
        /// action.
        /// </summary>
        protected override EmpowerJsonRpcResult Process(AppCanceledContract contract, IViewAction viewAction, EmpowerActionCenter empowerActionCenter)
        {
            try
            {
                empowerActionCenter.RespondAppCanceled();

                return EmpowerJsonRpcReturnCodes.GeneralSuccess;
            }
            catch (Exception e)
            {
                // The exception is not rethrown. Only its message reaches the caller, as a custom
                // error.
                return EmpowerJsonRpcResult.CreateErrorWithCustomMessage(e.Message);
            }
        }
    }
}
