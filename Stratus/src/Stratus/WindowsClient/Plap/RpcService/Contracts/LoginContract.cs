/*
 * Login status reply for the data contract serializer. Each DataMember name sets the serialized
 * key, so Status is written as status and OnboardingImage as onboardingImage.
 */
using System.Runtime.Serialization;

namespace Stratus.WindowsClient.Plap.RpcService.Contracts
{
    [DataContract]
    public class LoginContract
    {
        /// <summary>
        /// PlapLoginHandler fills this with a LoginState name as text, such as Waiting.
        /// </summary>
        [DataMember(Name = "status")]
        public string Status { get; set; }

        [DataMember(Name = "waitingMessage")]
        public string WaitingMessage { get; set; }

        [DataMember(Name = "error")]
        public string Error { get; set; }

        [DataMember(Name = "onboardingSecret")]
        public string OnboardingSecret { get; set; }

        [DataMember(Name = "onboardingImage")]
        public string OnboardingImage { get; set; }

        [DataMember(Name = "onboardingMessage")]
        public string OnboardingMessage { get; set; }
    }
}
