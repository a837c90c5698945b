/*
 * Data contract for remedy parameters.
 */
using System.Runtime.Serialization;


namespace Shared.Client.Logic.Components.ControlChannel.Contracts
{
    [DataContract]
    public class AppRemedyParamsContract
    {
        [DataMember(Name = "message")]
        public string Message { get; set; }

        [DataMember(Name = "providerId")]
        public string ProviderId { get; set; }

        /// <summary>
        /// The serialized key is "claimSuffix" while the property is ClaimsSuffix; renaming the
        /// property does not change the expected wire key.
        /// </summary>
        [DataMember(Name = "claimSuffix")]
        public string ClaimsSuffix { get; set; }

        [DataMember(Name = "actionIdentifier")]
        public string ActionIdentifier { get; set; }
    }
}
