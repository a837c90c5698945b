/*
 * OTP seed for enrolling a shared secret. It holds the secret, the barcode and the otpauth URL,
 * and copies them onto OTP and onboarding actions.
 */
using Shared.Client.Logic.Components.Ui.ProviderActions;

namespace Shared.Client.Logic.Components.UserAction.Types.Otp
{
    public class SecretOtp : IOtpSeed
    {
        private readonly string _secret;
        private readonly string _barcode;
        private readonly string _otpAuthUrl;

        public SecretOtp(string secret, string barcode, string otpAuthUrl)
        {
            _secret = secret;
            _barcode = barcode;
            _otpAuthUrl = otpAuthUrl;
        }

        public void InitializeAction(OtpAction action, OtpRemedyHandler handler)
        {
            // The seed-information request goes out before the action's fields are filled.
            handler.RequestOtpSeedInformationAction(this, action);
            action.Secret = _secret;
            action.Barcode = _barcode;
            action.OtpUrl = _otpAuthUrl;
        }

        public void DefaultActionData(OnBoardingOtpAction action)
        {
            // With a null or empty secret, the onboarding action keeps its existing values,
            // including its barcode and URL.
            if (!string.IsNullOrEmpty(_secret))
            {
                action.Secret = _secret;
                action.Barcode = _barcode;
                action.OtpAuthUrl = _otpAuthUrl;
            }
        }

        /// <summary>
        /// Wraps the stored secret, barcode and URL with the given message in a seed-information
        /// action.
        /// </summary>
        internal OtpSeedInformationAction ToInfoAction(string message) =>
            new OtpSeedInformationAction(message, _secret, _barcode, _otpAuthUrl);
    }
}
