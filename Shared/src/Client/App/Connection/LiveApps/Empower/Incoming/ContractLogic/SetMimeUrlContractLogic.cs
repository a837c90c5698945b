/*
 * Handles a request carrying a URL: it starts profile creation from the URL, submits the view
 * action with links if it is a login action, then blocks on the creation result. An
 * ErrorMessageException returns its message as a custom error, and any other exception is logged
 * as a warning and answered with GeneralError.
 */
using System;
using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;
using Shared.Client.App.Connection.LiveApps.Empower.JsonRpc;
using Shared.Client.Logic.Components.Ui.ProviderActions;
using Shared.Client.Logic.Components.Ui.ProviderActions.Types;
using Shared.Client.Logic.Exceptions;
using Shared.Debug;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic
{
    public class SetMimeUrlContractLogic : EmpowerContractLogic<UrlContract>
    {
        public SetMimeUrlContractLogic(UrlContract contract) : base(contract)
        {
        }

        protected override EmpowerJsonRpcResult Process(UrlContract contract,
            IViewAction viewAction,
            EmpowerActionCenter empowerActionCenter)
        {
            try
            {
                var createProfileAwaiter = empowerActionCenter.SetupLogic.CreateProfile(contract.Url);
                (viewAction as ILoginAction)?.SubmitWithLinks(true);
                // Blocking comes only after SubmitWithLinks, so the submit is not held up by the
                // creation result.
                createProfileAwaiter.GetResult();
            }
            catch (ErrorMessageException e)
            {
                return EmpowerJsonRpcResult.CreateErrorWithCustomMessage(e.Message);
            }
            catch (Exception e)
            {
                Log.Warn($"Unexpected error during setMimeUrl: {e.Message}");
                return EmpowerJsonRpcReturnCodes.GeneralError;
            }

            return EmpowerJsonRpcReturnCodes.GeneralSuccess;
        }
    }
}
