/*
 * Cancels the onboarding OTP step on request. The request carries no data, and the step is acted
 * on only when the current view action is an OnBoardingOtpAction.
 */
using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;
using Shared.Client.App.Connection.LiveApps.Empower.JsonRpc;
using Shared.Client.Logic.Components.Ui.ProviderActions;
using Shared.Client.Logic.Components.Ui.ProviderActions.Types;
using Shared.Client.Logic.Components.Ui.Types;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic
{
    public class CancelLoginContractLogic : EmpowerContractLogic<EmptyContract>
    {
        public CancelLoginContractLogic(EmptyContract contract) : base(contract)
        {
        }

        protected override EmpowerJsonRpcResult Process(EmptyContract contract, IViewAction viewAction, EmpowerActionCenter empowerActionCenter)
        {
            // Any other view action, including null, fails the pattern match and returns the
            // general error code without canceling anything.
            if (!(viewAction is OnBoardingOtpAction otpAction))
                return EmpowerJsonRpcReturnCodes.GeneralError;

            otpAction.Cancel();

            return EmpowerJsonRpcReturnCodes.GeneralSuccess;
        }
    }
}
