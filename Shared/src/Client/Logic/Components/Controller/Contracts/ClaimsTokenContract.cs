/*
 * Describes a claims token by its id, distinguished name and expiry string, with the plain claims
 * as a name-to-value map.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;


namespace Shared.Client.Logic.Components.Controller.Contracts
{
    [DataContract]
    public class ClaimsTokenContract
    {
        [DataMember(Name = "tokenId")]
        public string TokenId { get; set; }
        [DataMember(Name = "distinguishedName")]
        public string DistinguishedName { get; set; }
        [DataMember(Name = "expires")]
        public string Expires { get; set; }
        /// <summary>
        /// Values are typed as object, so their runtime types depend on what the deserializer
        /// produces for each claim.
        /// </summary>
        [DataMember(Name = "plainClaims")]
        public Dictionary<string, object> PlainClaims { get; set; }

        /// <summary>
        /// PlainClaims is interpolated directly, which for a Dictionary yields its type name rather
        /// than its entries.
        /// </summary>
        public override string ToString() =>
            $"{nameof(TokenId)}: {TokenId}, {nameof(DistinguishedName)}: {DistinguishedName}, " +
            $"{nameof(Expires)}: {Expires}, {nameof(PlainClaims)}: {PlainClaims}";

    }
}
