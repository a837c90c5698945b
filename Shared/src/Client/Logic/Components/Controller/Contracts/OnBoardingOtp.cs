/*
 * Pairs a one-time password with a state string, sent inside LoginContract as "otp".
 */
using System.Runtime.Serialization;

namespace Shared.Client.Logic.Components.Controller.Contracts
{
    /// <summary>
    /// Used with <see cref="LoginContract"/>
    /// </summary>
    [DataContract]
    public class OnBoardingOtp
    {
        [DataMember(Name = "otp")]
        public string Otp { get; set; }

        [DataMember(Name = "state")]
        public string State { get; set; }
    }
}
