/*
 * Triggers the FIDO2 step of onboarding MFA. The request carries no data, and the current view
 * action must be an OnBoardingOtpAction, which is cleared of errors and submitted.
 */
using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;
using Shared.Client.App.Connection.LiveApps.Empower.JsonRpc;
using Shared.Client.Logic.Components.Ui.ProviderActions;
using Shared.Client.Logic.Components.Ui.ProviderActions.Types;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic
{
    public class LoginMfaFido2ContractLogic : EmpowerContractLogic<EmptyContract>
    {
        public LoginMfaFido2ContractLogic(EmptyContract contract) : base(contract)
        {
        }

        protected override EmpowerJsonRpcResult Process(EmptyContract contract, IViewAction viewAction, EmpowerActionCenter empowerActionCenter)
        {
            // This step uses the same OnBoardingOtpAction type as the code step. Any other view
            // action returns the general error.
            if (!(viewAction is OnBoardingOtpAction fido2Action))
                return EmpowerJsonRpcReturnCodes.GeneralError;

            // No code is set here. Earlier errors are cleared so that only this submission's
            // errors remain.
            fido2Action.RemoveErrorMessages();
            fido2Action.Submit();

            return EmpowerJsonRpcReturnCodes.GeneralSuccess;
        }
    }
}
