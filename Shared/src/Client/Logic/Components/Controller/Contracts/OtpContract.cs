/*
 * OTP submission body, carrying the OTP value, claim suffix and provider id, with a type that
 * defaults to time-based.
 */
using System;
using System.Runtime.Serialization;

namespace Shared.Client.Logic.Components.Controller.Contracts
{
    [DataContract]
    public class OtpContract
    {
        /// <summary>
        /// The setter is protected, so only this class and its subclasses choose the type.
        /// </summary>
        [DataMember(Name = "type")]
        public string Type { get; protected set; }

        [DataMember(Name = "otp")]
        public string Otp { get; set; }

        [DataMember(Name = "claimSuffix")]
        public string ClaimSuffix { get; set; }

        /// <summary>
        /// As a Guid, ProviderId is never null. An unset value is sent as Guid.Empty.
        /// </summary>
        [DataMember(Name = "providerId")]
        public Guid ProviderId { get; set; }

        public OtpContract()
        {
            Type = "DefaultTimeBased";
        }

        /// <summary>
        /// The OTP value itself is left out of the log line.
        /// </summary>
        public override string ToString()
        {
            return $"{nameof(Type)}: {Type}, {nameof(ClaimSuffix)}: {ClaimSuffix}, {nameof(ProviderId)}: {ProviderId}";
        }
    }
}
