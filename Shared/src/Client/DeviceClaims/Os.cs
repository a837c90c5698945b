/*
 * Describes the operating system and is used as the "os" device claim, serialized with lowercase
 * member names. Its setters are protected, so only this class or a subclass fills it. Equality and
 * hashing cover name, family, version, type, platform and hostname, but not the locale id or the
 * parent.
 */
using System.Globalization;
using System.Runtime.Serialization;

namespace Shared.Client.DeviceClaims
{
    [DataContract]
    public class Os
    {
        [DataMember(Name = "name")]
        public string Name { get; protected set; }

        [DataMember(Name = "family")]
        public string Family { get; protected set; }

        [DataMember(Name = "version")]
        public string Version { get; protected set; }

        [DataMember(Name = "type")]
        public string Type { get; protected set; }

        [DataMember(Name = "platform")]
        public string Platform { get; protected set; }

        [DataMember(Name = "hostname")]
        public string Hostname { get; protected set; }

        [DataMember(Name = "lcid")]
        public string Lcid { get; protected set; }

        /// <summary>
        /// Left out of serialized output when null.
        /// </summary>
        [DataMember(Name = "parent", EmitDefaultValue = false)]
        public string Parent { get; protected set; }

        /// <summary>
        /// Leaves every property null, including Lcid.
        /// </summary>
        public Os()
        {
        }

        public Os(string name, string family, string version, string type, string platform, string hostname, string parent = null)
        {
            Name = name;
            Family = family;
            Version = version;
            Type = type;
            Platform = platform;
            Hostname = hostname;
            // The LCID comes from the current culture at construction time, for example "1033" for
            // en-US.
            Lcid = CultureInfo.CurrentCulture.LCID.ToString();
            Parent = parent;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // The is check admits subclasses, so an Os and a derived instance with the same six
            // fields compare equal.
            return obj is Os && Equals((Os) obj);
        }

        protected bool Equals(Os other)
        {
            return string.Equals(Name, other.Name) && string.Equals(Family, other.Family) && string.Equals(Version, other.Version) && string.Equals(Type, other.Type) && string.Equals(Platform, other.Platform) && string.Equals(Hostname, other.Hostname);
        }

        /// <summary>
        /// Uses the same six fields as Equals, so equal objects hash alike. A null field
        /// contributes 0, and unchecked lets the multiply-by-397 and XOR chain wrap on overflow
        /// instead of throwing.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = Name != null ? Name.GetHashCode() : 0;
                hashCode = (hashCode * 397) ^ (Family != null ? Family.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (Version != null ? Version.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (Type != null ? Type.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (Platform != null ? Platform.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (Hostname != null ? Hostname.GetHashCode() : 0);
                return hashCode;
            }
        }
    }
}
