/*
 * Controller reply that starts an OTP step. For setup it can give a secret, a barcode and an
 * otpauth URL. It also carries the message, state, timeout and challenge for the next request,
 * plus flags for sending a password and for a registration flow.
 */
using System.Runtime.Serialization;

namespace Shared.Client.Logic.Components.Controller.Contracts
{
    [DataContract]
    public class OtpInitializationResponseContract
    {
        [DataMember(Name = "type")]
        public string Type { get; set; }

        /// <summary>
        /// Secret, Barcode and OtpAuthUrl are not written by ToString.
        /// </summary>
        [DataMember(Name = "secret")]
        public string Secret { get; set; }

        [DataMember(Name = "barcode")]
        public string Barcode { get; set; }

        [DataMember(Name = "otpAuthUrl")]
        public string OtpAuthUrl { get; set; }

        [DataMember(Name = "responseMessage")]
        public string ResponseMessage { get; set; }

        /// <summary>
        /// State is a string carried forward to the follow-up request.
        /// </summary>
        [DataMember(Name = "state")]
        public string State { get; set; }

        [DataMember(Name = "timeout")]
        public int Timeout { get; set; }

        [DataMember(Name = "sendPassword")]
        public bool SendPassword { get; set; }

        [DataMember(Name = "challenge")]
        public string Challenge { get; set; }

        /// <summary>
        /// The wire name is "registrationFlow", while the property is IsRegistrationFlow.
        /// </summary>
        [DataMember(Name = "registrationFlow")]
        public bool IsRegistrationFlow { get; set; }

        public override string ToString()
        {
            return $"{nameof(Type)}: {Type}, {nameof(ResponseMessage)}: {ResponseMessage}, {nameof(State)}: {State}, {nameof(Timeout)}: {Timeout}, {nameof(SendPassword)}: {SendPassword}, {nameof(Challenge)}: {Challenge}, {nameof(IsRegistrationFlow)}: {IsRegistrationFlow}";
        }
    }
}
