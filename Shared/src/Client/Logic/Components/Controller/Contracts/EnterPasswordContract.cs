/*
 * Request body that answers a password or second-step prompt. It can carry a SAML response, a
 * password or signed data, together with the claim suffix and provider id.
 */
using System.Runtime.Serialization;

namespace Shared.Client.Logic.Components.Controller.Contracts
{
    [DataContract]
    public class EnterPasswordContract
    {
        /// <summary>
        /// With EmitDefaultValue set to false, a null member is left out of the serialized request.
        /// ClaimSuffix lacks that setting, so it is always sent, even when null.
        /// </summary>
        [DataMember(Name = "samlResponse", EmitDefaultValue = false)]
        public string SamlResponse { get; set; }

        [DataMember(Name = "password", EmitDefaultValue = false)]
        public string Password { get; set; }

        [DataMember(Name = "signedData", EmitDefaultValue = false)]
        public SignedData SignedData { get; set; }

        [DataMember(Name = "claimSuffix")]
        public string ClaimSuffix { get; set; }

        [DataMember(Name = "providerId", EmitDefaultValue = false)]
        public string ProviderId { get; set; }

        /// <summary>
        /// Only ClaimSuffix and ProviderId are written, so the password, SAML response and signed
        /// data stay out of logs.
        /// </summary>
        public override string ToString()
        {
            return $"{nameof(ClaimSuffix)}: {ClaimSuffix}, {nameof(ProviderId)}: {ProviderId}";
        }
    }
}
