/*
 * Holds a client configuration as a data contract: certificates, the list of sites, DNS settings,
 * controllers, ringfence rules and verification flags. Both constructors start the certificate
 * strings and the DNS and controller lists empty, and Equals and ToString enumerate those lists
 * without null checks. RingfenceRules stays null until it is set. Equality goes through the ==
 * operator or Equals(object), and both end in the protected Equals.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Shared.Client.Logic.Provider.Contracts;
using Shared.Extensions;

namespace Shared.Client.Logic.Components.Sites.Types
{
    [DataContract]
    public class SiteConfig
    {
        [DataMember(Name = "clientp12")]
        public string ClientCertificateP12;

        [DataMember(Name = "cacert")]
        public string CaCert;

        [DataMember(Name = "sites")]
        public readonly List<Site> Sites;

        [DataMember(Name = "id")]
        public readonly string Id;

        [DataMember(Name = "dns-servers")]
        public List<string> DnsServers;

        [DataMember(Name = "dns-search-domains")]
        public List<string> DnsSearchDomains;

        [DataMember(Name = "controllers")]
        public List<string> Controllers;

        [DataMember(Name = "block-local-dns")]
        public bool BlockLocalDnsRequests;

        [DataMember(Name = "ringfence-rules")]
        public List<RingfenceContract> RingfenceRules;

        [DataMember(Name = "verify-firewall")]
        public bool VerifyFirewall;

        [DataMember(Name = "verify-routes")]
        public bool VerifyRoutes;

        [DataMember(Name = "background", EmitDefaultValue = false)]
        public bool Background;

        /// <summary>
        /// With no argument the site list starts empty rather than null.
        /// </summary>
        public SiteConfig() : this(new List<Site>()) { }

        public SiteConfig(List<Site> vpns)
        {
            // A fixed literal, not a generated value, so every instance gets the same Id.
            Id = "staticid";
            ClientCertificateP12 = "";
            CaCert = "";
            Sites = vpns;
            DnsServers = new List<string>();
            DnsSearchDomains = new List<string>();
            Controllers = new List<string>();
        }

        public override string ToString()
        {
            // The P12 client certificate is printed as a single asterisk, while CaCert is printed
            // in full; Background is left out.
            return "ClientCertificateP12: *" +
                   ", CaCert: " + CaCert +
                   ", Sites: " + Sites.ToArrayString() +
                   ", Id: " + Id +
                   ", DnsServers: " + DnsServers.ToArrayString() + ", " +
                   $"DnsSearchDomains: {DnsSearchDomains.ToArrayString()}, Controllers: {Controllers.ToArrayString()}, BlockLocalDnsRequests: {BlockLocalDnsRequests}, " +
                   $"RingfenceRules: {RingfenceRules.ToArrayString()}, VerifyFirewall: {VerifyFirewall}, VerifyRoutes: {VerifyRoutes}";
        }

        public static bool operator ==(SiteConfig a, SiteConfig b)
        {
            // The same reference, including both null, is equal; exactly one null is unequal, so
            // a.Equals never sees a null argument.
            if (ReferenceEquals(a, b)) { return true; }
            if (ReferenceEquals(a, null) || (object)b == null) { return false; }

            return a.Equals(b);
        }

        public static bool operator !=(SiteConfig a, SiteConfig b)
        {
            return !(a == b);
        }

        /// <summary>
        /// Sites, DNS servers, search domains and controllers must match element by element in
        /// order, each Site by its value equality. RingfenceRules go through object.Equals, which
        /// for List&lt;T&gt; matches only when both are null or they are the same list instance.
        /// Background takes no part.
        /// </summary>
        protected bool Equals(SiteConfig other)
        {
            return BlockLocalDnsRequests.Equals(other.BlockLocalDnsRequests) &&
                   Equals(RingfenceRules, other.RingfenceRules) &&
                   ClientCertificateP12 == other.ClientCertificateP12 &&
                   CaCert == other.CaCert &&
                   Sites.SequenceEqual(other.Sites) &&
                   Id == other.Id &&
                   DnsServers.SequenceEqual(other.DnsServers) &&
                   DnsSearchDomains.SequenceEqual(other.DnsSearchDomains) &&
                   Controllers.SequenceEqual(other.Controllers) &&
                   VerifyFirewall.Equals(other.VerifyFirewall) &&
                   VerifyRoutes.Equals(other.VerifyRoutes);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Requires the exact runtime type, so through this overload an instance of a subclass
            // never equals a plain SiteConfig.
            if (obj.GetType() != GetType()) return false;
            return Equals((SiteConfig)obj);
        }

        public override int GetHashCode()
        {
            // Each field is folded in with a multiply by 397 and an XOR, and null references add
            // 0; unchecked lets the multiplication wrap.
            unchecked
            {
                var hashCode = (ClientCertificateP12 != null ? ClientCertificateP12.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (CaCert != null ? CaCert.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (Sites != null ? Sites.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (Id != null ? Id.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (DnsServers != null ? DnsServers.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (DnsSearchDomains != null ? DnsSearchDomains.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (Controllers != null ? Controllers.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ BlockLocalDnsRequests.GetHashCode();
                hashCode = (hashCode * 397) ^ (RingfenceRules != null ? RingfenceRules.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ VerifyFirewall.GetHashCode();
                hashCode = (hashCode * 397) ^ VerifyRoutes.GetHashCode();
                return hashCode;
            }
        }
    }
}
