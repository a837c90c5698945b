using System.Collections.Generic;
using System.Linq;

namespace Shared.Client.Vpn
{
    /// <summary>
    /// A site as the UI lists it.
    /// </summary>
    public class Site
    {
        public Site(string name)
        {
            Name = name;
        }

        public string Name { get; }
        public string ShortName { get; set; }
        public bool Connected { get; set; }
        public string ConnectedGateway { get; set; }
        public int EntitlementCount { get; set; }

        public static bool AreSitesEqual(List<Site> sites, List<Site> otherSites)
        {
            if (sites == null || otherSites == null)
            {
                return sites == otherSites;
            }
            return sites.Count == otherSites.Count && sites.Zip(otherSites, (a, b) => a.Equals(b)).All(equal => equal);
        }

        public override bool Equals(object obj)
        {
            return obj is Site other && Name == other.Name && ShortName == other.ShortName && Connected == other.Connected &&
                   ConnectedGateway == other.ConnectedGateway && EntitlementCount == other.EntitlementCount;
        }

        public override int GetHashCode()
        {
            return Name?.GetHashCode() ?? 0;
        }
    }
}
