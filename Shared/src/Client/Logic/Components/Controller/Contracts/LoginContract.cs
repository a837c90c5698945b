/*
 * Login request body sent to the controller. It names the identity provider, device and platform,
 * and carries whichever credentials apply: username and password, SAML response, onboarding
 * cookie, OTP or signed data.
 */
using System.Runtime.Serialization;

namespace Shared.Client.Logic.Components.Controller.Contracts
{
    [DataContract]
    public class LoginContract
    {
        [DataMember(Name = "providerName")]
        public string ProviderName { get; set; }

        /// <summary>
        /// Members with EmitDefaultValue set to false are dropped from the request when null.
        /// ProviderName, DeviceId and Platform are always sent.
        /// </summary>
        [DataMember(Name = "username", EmitDefaultValue = false)]
        public string Username { get; set; }

        [DataMember(Name = "password", EmitDefaultValue = false)]
        public string Password { get; set; }

        [DataMember(Name = "deviceId")]
        public string DeviceId { get; set; }

        [DataMember(Name = "hostname", EmitDefaultValue = false)]
        public string Hostname { get; set; }

        [DataMember(Name = "platform")]
        public string Platform { get; set; }

        [DataMember(Name = "samlResponse", EmitDefaultValue = false)]
        public string SAMLResponse { get; set; }

        [DataMember(Name = "onBoardingCookie", EmitDefaultValue = false)]
        public string OnBoardingCookie { get; set; }

        [DataMember(Name = "otp", EmitDefaultValue = false)]
        public OnBoardingOtp Otp { get; set; }

        [DataMember(Name = "signedData", EmitDefaultValue = false)]
        public SignedData SignedData { get; set; }

        /// <summary>
        /// Writes only the provider, username, device id and platform. The password, SAML response,
        /// cookie, OTP and signed data stay out of logs.
        /// </summary>
        public override string ToString()
        {
            return $"{nameof(ProviderName)}: {ProviderName}, {nameof(Username)}: {Username}, {nameof(DeviceId)}: {DeviceId}, {nameof(Platform)}: {Platform}";
        }
    }
}
