/*
 * Informational action that shows OTP seed details; all three values are fixed at construction.
 */
namespace Shared.Client.Logic.Components.Ui.ProviderActions
{
    public class OtpSeedInformationAction : SystemInformationAction
    {
        public OtpSeedInformationAction(string message, string secret, string barcode, string otpAuthUrl) : base(message)
        {
            Secret = secret;
            Barcode = barcode;
            OtpAuthUrl = otpAuthUrl;
        }

        public string Secret { get; }

        public string Barcode { get; }

        public string OtpAuthUrl { get; }
    }
}
