/*
 * Describes one site's configuration as a data contract whose fields are set once in the
 * constructor. Equality and hashing are by value: the operators forward to the private Equals,
 * which compares the id, both addresses, the routing flag and the three lists element by element
 * in order, and GetHashCode folds in the same fields. ShortName and SpaConfigWithMode take no part
 * in equality, hashing or ToString.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Shared.Client.Logic.Components.Gateway.Types;
using Shared.Client.Spa;
using Shared.Extensions;

namespace Shared.Client.Logic.Components.Sites.Types
{
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1034:NestedTypesShouldNotBeVisible")]
    [DataContract]
    public struct Site
    {
        [DataMember(Name = "id")]
        public readonly string Id;

        /// <summary>
        /// EmitDefaultValue = false leaves this member out of serialized output when it is null;
        /// members without it are written even when null.
        /// </summary>
        [DataMember(Name = "shortName", EmitDefaultValue = false)]
        public readonly string ShortName;

        [DataMember(Name = "ip4", EmitDefaultValue = false)]
        public readonly string AllocatedIpv4;

        [DataMember(Name = "ip6", EmitDefaultValue = false)]
        public readonly string AllocatedIpv6;

        [DataMember(Name = "gateways")]
        public readonly List<Gateway.Types.Gateway> Gateways;

        [DataMember(Name = "entitlement-based-routing")]
        public readonly bool EntitlementBasedRouting;

        [DataMember(Name = "routes")]
        public readonly List<string> Routes;

        [DataMember(Name = "excluded-routes")]
        public readonly List<string> ExcludedRoutes;

        [DataMember(Name = "spa")]
        public readonly SpaConfigWithMode SpaConfigWithMode;

        public Site(
            string id,
            string shortName,
            string allocatedIpv4,
            string allocatedIpv6,
            List<Gateway.Types.Gateway> gateways,
            bool entitlementBasedRouting,
            List<string> routes,
            List<string> excludedRoutes,
            SpaConfigWithMode spaConfigWithMode
        ) {
            Id = id;
            ShortName = shortName;
            AllocatedIpv4 = allocatedIpv4;
            AllocatedIpv6 = allocatedIpv6;
            Gateways = gateways;
            EntitlementBasedRouting = entitlementBasedRouting;
            Routes = routes;
            ExcludedRoutes = excludedRoutes;
            SpaConfigWithMode = spaConfigWithMode;
        }

        public override string ToString()
        {
            return
                $"Gateways: {Gateways.ToArrayString()}, EntitlementBasedRouting: {EntitlementBasedRouting}, Routes: {Routes.ToArrayString()}, ExcludedRoutes: {ExcludedRoutes.ToArrayString()}, AllocatedIpv4: {AllocatedIpv4}, AllocatedIpv6: {AllocatedIpv6}, Id: {Id}";
        }

        /// <summary>
        /// Site is a struct, so neither operand can be null and no null check is needed.
        /// </summary>
        public static bool operator ==(Site a, Site b)
        {
            return a.Equals(b);
        }

        public static bool operator !=(Site a, Site b)
        {
            return !(a == b);
        }

        private bool Equals(Site other)
        {
            return string.Equals(Id, other.Id) && AllocatedIpv4 == other.AllocatedIpv4 &&
                   AllocatedIpv6 == other.AllocatedIpv6 && ListsEqual(ExcludedRoutes, other.ExcludedRoutes) &&
                   ListsEqual(Gateways, other.Gateways) &&
                   EntitlementBasedRouting == other.EntitlementBasedRouting &&
                   ListsEqual(Routes, other.Routes);
        }

        /// <summary>
        /// Two null lists count as equal, and null against non-null as unequal; otherwise elements
        /// must match in the same order, so [a, b] differs from [b, a].
        /// </summary>
        private static bool ListsEqual<T>(List<T> a, List<T> b)
        {
            if (a == null || b == null) return a == b;
            return a.SequenceEqual(b);
        }

        /// <summary>
        /// Order-sensitive like ListsEqual, so equal lists give equal hashes; null and empty lists
        /// both give 0. For [x, y] the result is (hash(x) * 397) ^ hash(y), wrapping on overflow
        /// inside unchecked.
        /// </summary>
        private static int ListHashCode<T>(List<T> list)
        {
            if (list == null) return 0;
            unchecked
            {
                var hash = 0;
                foreach (var item in list) hash = (hash * 397) ^ EqualityComparer<T>.Default.GetHashCode(item);
                return hash;
            }
        }

        public override bool Equals(object obj)
        {
            // Any non-Site object, null included, gives false; a boxed Site is unboxed and
            // compared by value.
            return obj is Site && Equals((Site)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = (Id?.GetHashCode() ?? 0);
                hashCode = (hashCode * 397) ^ (AllocatedIpv4?.GetHashCode() ?? 0);
                hashCode = (hashCode * 397) ^ (AllocatedIpv6?.GetHashCode() ?? 0);
                hashCode = (hashCode * 397) ^ ListHashCode(Gateways);
                hashCode = (hashCode * 397) ^ EntitlementBasedRouting.GetHashCode();
                hashCode = (hashCode * 397) ^ ListHashCode(Routes);
                hashCode = (hashCode * 397) ^ ListHashCode(ExcludedRoutes);
                return hashCode;
            }
        }
    }
}
