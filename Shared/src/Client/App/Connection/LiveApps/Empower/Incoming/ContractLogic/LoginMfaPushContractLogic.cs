/*
 * Triggers the push step of onboarding MFA. The request has no fields, and the current view action
 * must be an OnBoardingOtpAction, which is cleared of errors and submitted.
 */
using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;
using Shared.Client.App.Connection.LiveApps.Empower.JsonRpc;
using Shared.Client.Logic.Components.Ui.ProviderActions;
using Shared.Client.Logic.Components.Ui.ProviderActions.Types;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic
{
    public class LoginMfaPushContractLogic : EmpowerContractLogic<EmptyContract>
    {
        public LoginMfaPushContractLogic(EmptyContract contract) : base(contract)
        {
        }

        protected override EmpowerJsonRpcResult Process(EmptyContract contract, IViewAction viewAction, EmpowerActionCenter empowerActionCenter)
        {
            // Any view action that is not an OnBoardingOtpAction, null included, returns the
            // general error with no side effects.
            if (!(viewAction is OnBoardingOtpAction otpAction))
                return EmpowerJsonRpcReturnCodes.GeneralError;

            otpAction.RemoveErrorMessages();
            otpAction.Submit();

            return EmpowerJsonRpcReturnCodes.GeneralSuccess;
        }
    }
}
