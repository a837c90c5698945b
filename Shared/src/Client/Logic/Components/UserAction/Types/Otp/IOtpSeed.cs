/*
 * OTP seed that sets up an OtpAction with its handler, or fills defaults on an on-boarding action.
 */
using Shared.Client.Logic.Components.Ui.Types;
using Shared.Client.Logic.Components.Ui.ProviderActions;

namespace Shared.Client.Logic.Components.UserAction.Types.Otp
{
    public interface IOtpSeed
    {
        void InitializeAction(OtpAction action, OtpRemedyHandler handler);

        void DefaultActionData(OnBoardingOtpAction action);
    }
}
