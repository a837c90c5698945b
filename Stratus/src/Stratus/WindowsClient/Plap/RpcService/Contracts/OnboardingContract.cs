/*
 * Carries a single onboarding secret, serialized under the key onboardingSecret.
 */
using System.Runtime.Serialization;

namespace Stratus.WindowsClient.Plap.RpcService.Contracts
{
    [DataContract]
    public class OnboardingContract
    {
        [DataMember(Name = "onboardingSecret")]
        public string OnboardingSecret { get; set; }
    }
}
