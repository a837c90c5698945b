/*
 * Holds the deployable VPN state, made up of sites with their routes and gateways plus the DNS
 * settings and controller list, and derives from it the route set to install. GetRouteList gathers
 * static and dynamic routes from every site and reduces them with Route.MinimumSubset to those
 * that no broader route already covers. It then remembers that result. NeedsRestart recomputes the
 * same list and reports whether it differs from the remembered one, so GetRouteList has to be
 * called first for that answer to mean anything. Route parses CIDR text into address and mask
 * bytes for containment and ordering, and VpnGateway splits its configured weight into a group and
 * a weight within it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace Shared.Vpn
{
    [DataContract]
    public class VpnDeployment
    {
        [DataMember]
        public List<VpnSite> Sites { get; }

        [DataMember]
        public List<string> DnsServers { get; }

        [DataMember]
        public List<string> SearchDomains { get; }

        [DataMember]
        public List<string> Controllers { get; }

        /// <summary>
        /// Route list last handed out by GetRouteList. It starts empty, so NeedsRestart reports
        /// true before the first call unless no site has any route.
        /// </summary>
        private List<string> ActiveRoutes = new List<string>();

        [JsonConstructor]
        public VpnDeployment(List<VpnSite> sites, List<string> dnsServers, List<string> searchDomains, List<string> controllers)
        {
            Sites = sites;
            DnsServers = dnsServers;
            SearchDomains = searchDomains;
            Controllers = controllers;
        }

        public string GetIP(bool ipv4)
        {
            // Returns the address of the first site that holds one of the requested family, or
            // null when no site does.
            var site = Sites.Find(s => s.HasIP(ipv4));
            return ipv4 ? site?.Ip4 : site?.Ip6;
        }

        public List<string> GetRouteList()
        {
            ActiveRoutes = GetNewRouteList();
            return ActiveRoutes;
        }

        private List<string> GetNewRouteList()
        {
            var routes = new List<Route>();
            Sites.ForEach(site =>
            {
                routes.AddRange(site.Routes.Select(r => new Route(r)));
                routes.AddRange(site.DynamicRoutes.Select(r => new Route(r)));
            });

            var mms = Route.MinimumSubset(routes);
            return mms.Select(r => r.ToString()).ToList();
        }

        public bool NeedsRestart()
        {
            // Compares order as well as content. Both lists come out of MinimumSubset sorted, so
            // an unchanged route set compares equal.
            return !ActiveRoutes.SequenceEqual(GetNewRouteList());
        }

        protected bool Equals(VpnDeployment other)
        {
            return Equals(Sites, other.Sites) && Equals(DnsServers, other.DnsServers) && Equals(SearchDomains, other.SearchDomains) && Equals(Controllers, other.Controllers);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals((VpnDeployment)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Uses the same four members as Equals, so equal deployments hash alike.
                var hashCode = Sites != null ? Sites.GetHashCode() : 0;
                hashCode = (hashCode * 397) ^ (DnsServers != null ? DnsServers.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (SearchDomains != null ? SearchDomains.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (Controllers != null ? Controllers.GetHashCode() : 0);
                return hashCode;
            }
        }
    }

    public class Route: IComparable<Route>
    {
      public IPAddress Address {get;}
      public byte Cidr {get;}
      public byte[] baddress {get;}
      public byte[] bmask {get;}
      /// <summary>
      /// Expects text of the form address/prefix. Text without a slash, or with a part that cannot
      /// be parsed, throws.
      /// </summary>
      public Route(string s)
      {
          var p = s.Split('/');
          Address = IPAddress.Parse(p[0]);
          Cidr = byte.Parse(p[1]);
          baddress = Address.GetAddressBytes();
          bmask = new byte[baddress.Length];
          var blocks = Cidr / 8;
          for (int i = 0; i < blocks; i++)
          {
            bmask[i] = 0xff;
          }
          // Bits left over after whole bytes. For /20, blocks is 2, so the first two mask bytes
          // are 0xff; rem is 4, and 0xff shifted left by 4 keeps 0xf0 in the byte, giving a mask
          // of ff ff f0 00.
          var rem = Cidr - ( blocks * 8 );
          if (rem > 0)
          {
            bmask[blocks] = 0xff;
            bmask[blocks] <<= (8-rem);
          }
      }

      public bool Contains(Route r)
      {
          // A route can only contain one of the same family that is at least as narrow. The bytes
          // are then compared under this route's mask, so a /8 contains any /16 whose first byte
          // matches.
          if (r.Address.AddressFamily != Address.AddressFamily || r.Cidr < Cidr)
          {
              return false;
          }
          for(int i = 0; i < baddress.Length; i++)
          {
              if ((baddress[i] & bmask[i]) != (r.baddress[i] & bmask[i]))
              {
                  return false;
              }
          }
          return true;
      }

      /// <summary>
      /// Orders broader prefixes first, then by address text, which MinimumSubset relies on.
      /// </summary>
      public int CompareTo(Route o)
      {
          if (Cidr < o.Cidr)
          {
              return -1;
          }
          if (Cidr > o.Cidr)
          {
              return 1;
          }
          return Address.ToString().CompareTo(o.Address.ToString());
      }

      public override String ToString()
      {
        return Address.ToString() + "/" + Cidr.ToString();
      }

      public static List<Route> MinimumSubset(List<Route> routes)
      {
        var set = new List<Route>();
        // Sorts the caller's list in place. With the broadest routes first, any route that covers
        // a later one is already in set when the later one arrives. A covered route or an exact
        // duplicate is therefore dropped, and only the covering route stays.
        routes.Sort();
        foreach (var r in routes)
        {
            if (!set.Exists(l => l.Contains(r)))
            {
                set.Add(r);
            }
        }
        set.Sort();
        return set;
      }
    }

    [DataContract]
    public class VpnGateway
    {
        [DataMember]
        public string Id { get; }

        [DataMember]
        public string Hostname { get; }

        [DataMember(EmitDefaultValue = false)]
        public string Ip { get; }

        [DataMember]
        public int Port { get; }

        [DataMember]
        public string Protocol { get; }

        [DataMember]
        public int Weight { get; }

        /// <summary>
        /// These properties are not marked DataMember, so the health and timing values stay out of
        /// the serialized form.
        /// </summary>
        public uint AppsTotal { get; set; }
        public uint AppsUnhealthy { get; set; }
        public DateTime AppsHealthTime { get; set; } = DateTime.MinValue;

        public DateTime DeadAt { get; set; } = DateTime.MinValue;

        /// <summary>
        /// Thousands part of the configured weight: a weight of 2050 gives Group 2 and Weight 50.
        /// </summary>
        public uint Group { get; }

        [JsonConstructor]
        public VpnGateway(string id, string hostname, string ip, int port, string protocol, int weight)
        {
            Id = id;
            Hostname = hostname;
            Ip = ip;
            Port = port;
            Protocol = protocol;
            Weight = weight % 1000;
            Group = (uint)(weight / 1000);
        }

        /// <summary>
        /// Leaves Ip null; EmitDefaultValue=false then leaves it out of the serialized data.
        /// </summary>
        public VpnGateway(string id, string address, int port, string protocol, int weight)
        {
            Id = id;
            Port = port;
            Protocol = protocol;
            Weight = weight % 1000;
            Group = (uint)(weight / 1000);
            Hostname = address;
        }

        protected bool Equals(VpnGateway other)
        {
            // Id and the health and timing properties take no part in equality.
            return string.Equals(Hostname, other.Hostname) && string.Equals(Ip, other.Ip) && Port == other.Port && string.Equals(Protocol, other.Protocol) && Weight == other.Weight && Group == other.Group;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals((VpnGateway)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = (Hostname != null ? Hostname.GetHashCode() : 0) * 397 ^ (Ip != null ? Ip.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ Port.GetHashCode();
                hashCode = (hashCode * 397) ^ (Protocol != null ? Protocol.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ Weight.GetHashCode();
                hashCode = (hashCode * 397) ^ Group.GetHashCode();
                return hashCode;
            }
        }
    }
}
