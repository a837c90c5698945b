using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Stratus.WindowsClient.SettingsManagement.ProfileStorage
{
    /// <summary>
    /// The stored profiles: each profile's JSON by its id.
    /// </summary>
    [DataContract]
    public class ProfilesDataContract
    {
        [DataMember(Name = "profiles")]
        public Dictionary<string, string> Profiles { get; set; } = new Dictionary<string, string>();
    }
}
