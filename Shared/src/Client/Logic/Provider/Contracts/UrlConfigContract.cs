/*
 * Config carried inside a controller link. The setup code falls back to other values when spa, the
 * provider name or the profile name are missing.
 */
using System.Runtime.Serialization;
using Shared.Client.Spa;

namespace Shared.Client.Logic.Provider.Contracts
{
    [DataContract]
    public class UrlConfigContract
    {
        [DataMember(Name = "spa")]
        public SpaConfig Spa { get; set; }

        [DataMember(Name="caFingerprint")]
        public string CaFingerprint { get; set; }

        [DataMember(Name = "identityProviderName")]
        public string IdentityProviderName { get; set; }

        [DataMember(Name = "profileName")]
        public string ProfileName { get; set; }
    }
}
