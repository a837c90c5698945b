/*
 * Onboarding login data for setting up a second factor: the seed, barcode and URL for enrolment,
 * plus push/FIDO2 flags and the entered code. It inherits a ServiceResponse that throws.
 */
namespace Shared.Client.Logic.Components.Ui.ProviderActions
{
    public class OnBoardingOtpAction : OnboardingLoginAction
    {
        public string Message { get; set; }
        public string Secret { get; set; }
        public string Barcode { get; set; }
        public string OtpAuthUrl { get; set; }
        public bool Push { get; set; }
        public bool FIDO2 { get; set; }
        public bool WaitingPush { get; set; }
        public string ExtraErrorMessage { get; set; }
        public string Otp { get; set; }
    }
}
