/*
 * OTP seed for a FIDO2 challenge, used either for registration or for sign-in, that marks the
 * action as FIDO2 and processing.
 */
using Shared.Client.Logic.Components.Ui.ProviderActions;

namespace Shared.Client.Logic.Components.UserAction.Types.Otp
{
    public class FIDO2Otp : IOtpSeed
    {
        public string Challenge { get; }
        public bool IsRegistrationFlow { get; }
        public FIDO2Otp(string challenge, bool isRegistrationFlow)
        {
            Challenge = challenge;
            IsRegistrationFlow = isRegistrationFlow;
        }

        public void InitializeAction(OtpAction action, OtpRemedyHandler handler)
        {
            action.FIDO2 = true;
            action.Processing = true;
            // The flags are set before the task starts and before input is requested, so both see
            // a processing FIDO2 action.
            handler.StartFIDO2OtpTask(action, this);
            handler.RequestNewInput(action);
        }

        public void DefaultActionData(OnBoardingOtpAction action)
        {
        }
    }
}
