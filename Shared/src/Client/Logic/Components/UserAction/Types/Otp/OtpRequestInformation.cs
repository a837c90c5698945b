/*
 * Value bundle for one OTP validation request: the remedy, the entered code, the RADIUS state, the
 * timeout, and the push, FIDO2 and send-password flags. Only Otp can change after construction.
 */
namespace Shared.Client.Logic.Components.UserAction.Types.Otp
{
    public struct OtpRequestInformation
    {
        public RemedyProperties RemedyProperties { get; }
        public string Otp { get; set; }
        public string State { get; }
        public int Timeout { get; }
        public bool Push { get; }
        public bool FIDO2 { get; }
        public bool SendPassword { get; }
        
        public OtpRequestInformation(RemedyProperties remedyProperties, string otp, string state, int timeout, bool push, bool fido2, bool sendPassword)
        {
            RemedyProperties = remedyProperties;
            Otp = otp;
            State = state;
            Timeout = timeout;
            Push = push;
            FIDO2 = fido2;
            SendPassword = sendPassword;
        }

        /// <summary>
        /// The code and the flags are left out; only the remedy, state and timeout are listed.
        /// </summary>
        public override string ToString()
        {
            return $"RemedyProperties: '{RemedyProperties}', State: '{State}', Timeout: '{Timeout}'";
        }
    }
}
