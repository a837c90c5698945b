using System.Runtime.Serialization;

namespace Shared.Client.Tokens.Contracts
{
    /// <summary>
    /// The tokens the client proves itself with, to the controller (as the bearer) and to gateways.
    /// </summary>
    [DataContract]
    public class AuthTokenContract
    {
        [DataMember(Name = "claimsToken")]
        public string ClaimsToken { get; set; }

        [DataMember(Name = "untrustedClaimsToken")]
        public string UntrustedClaimsToken { get; set; }

        [DataMember(Name = "entitlementToken")]
        public string EntitlementToken { get; set; }

        [DataMember(Name = "version")]
        public int Version { get; set; }
    }
}
