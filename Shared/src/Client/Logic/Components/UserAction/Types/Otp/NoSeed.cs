/*
 * OTP seed with no extra data: it only asks for input and leaves onboarding actions unchanged.
 */
using Shared.Client.Logic.Components.Ui.ProviderActions;

namespace Shared.Client.Logic.Components.UserAction.Types.Otp
{
    public class NoSeed : IOtpSeed
    {
        public void InitializeAction(OtpAction action, OtpRemedyHandler handler)
        {
            handler.RequestNewInput(action);
        }

        public void DefaultActionData(OnBoardingOtpAction action)
        {
        }
    }
}
