/*
 * A REST error body that also reports whether an OTP is required and the message for it.
 */
using System.Runtime.Serialization;

namespace Shared.Client.Logic.Components.Controller.Contracts.Error
{
    public class OnBoardingRestErrorContract : RestErrorContract
    {
        [DataMember(Name = "otpRequired")]
        public bool OtpRequired { get; set; }

        [DataMember(Name = "otpMessage")]
        public string OtpMessage { get; set; }
    }
}
