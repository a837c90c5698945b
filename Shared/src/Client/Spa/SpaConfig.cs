using System.Runtime.Serialization;

namespace Shared.Client.Spa
{
    /// <summary>
    /// The single-packet-authorization key a connection knocks with.
    /// </summary>
    [DataContract]
    public class SpaConfig
    {
        [DataMember(Name = "name")]
        public string Name { get; set; }

        [DataMember(Name = "key")]
        public string Key { get; set; }

        /// <summary>
        /// The configuration used when neither the profile nor the link names one: no key.
        /// </summary>
        public static SpaConfig BuiltIn()
        {
            return new SpaConfig();
        }

        public SpaConfigWithMode ToSpaConfig()
        {
            return new SpaConfigWithMode { Name = Name, Key = Key, Mode = SpaConfigWithMode.UdpTcp };
        }
    }
}
