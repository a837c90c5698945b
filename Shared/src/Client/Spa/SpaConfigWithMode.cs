using System.Runtime.Serialization;

namespace Shared.Client.Spa
{
    /// <summary>
    /// A site's single-packet-authorization key and how the knock is sent.
    /// </summary>
    [DataContract]
    public class SpaConfigWithMode
    {
        public const string UdpTcp = "udp-tcp";

        [DataMember(Name = "name")]
        public string Name { get; set; }

        [DataMember(Name = "key")]
        public string Key { get; set; }

        [DataMember(Name = "mode")]
        public string Mode { get; set; }

        public override bool Equals(object obj)
        {
            return obj is SpaConfigWithMode other && Name == other.Name && Key == other.Key && Mode == other.Mode;
        }

        public override int GetHashCode()
        {
            return (Name + "|" + Key + "|" + Mode).GetHashCode();
        }
    }
}
