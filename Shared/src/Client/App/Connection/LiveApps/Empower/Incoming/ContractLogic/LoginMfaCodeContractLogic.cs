/*
 * Submits an MFA code during onboarding. The PIN from the contract is written into the current
 * OnBoardingOtpAction, which is then submitted. Any other view action gives the general error.
 */
using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;
using Shared.Client.App.Connection.LiveApps.Empower.JsonRpc;
using Shared.Client.Logic.Components.Ui.ProviderActions;
using Shared.Client.Logic.Components.Ui.ProviderActions.Types;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic
{
    public class LoginMfaCodeContractLogic : EmpowerContractLogic<LoginMfaCodeContract>
    {
        public LoginMfaCodeContractLogic(LoginMfaCodeContract contract) : base(contract)
        {
        }

        protected override EmpowerJsonRpcResult Process(LoginMfaCodeContract contract,
                                                        IViewAction viewAction,
                                                        EmpowerActionCenter empowerActionCenter)
        {
            // A null view action or one of another type fails here before any state is changed.
            if (!(viewAction is OnBoardingOtpAction otpAction))
                return EmpowerJsonRpcReturnCodes.GeneralError;

            // Order matters: the PIN is stored and stale error messages are cleared before Submit.
            // The submission then uses the new code, and later errors belong to this attempt.
            otpAction.Otp = contract.Pin;
            otpAction.RemoveErrorMessages();
            otpAction.Submit();

            return EmpowerJsonRpcReturnCodes.GeneralSuccess;
        }
    }
}
