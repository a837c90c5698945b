/*
 * Groups the DNS servers, the search domains and the flag for blocking local DNS requests into one
 * read-only value.
 */
using System.Collections.Generic;

namespace Shared.Client.Logic.Components.Controller.Types
{
    public struct DnsSettings
    {
        /// <summary>
        /// The struct is immutable, but the lists are references, so every copy shares the same
        /// list objects.
        /// </summary>
        public List<string> DnsServers { get; }
        public List<string> DnsSearchDomains { get; }
        public bool BlockLocalDnsRequests { get; }

        public DnsSettings(List<string> servers, List<string> searchDomains, bool blockLocalDnsRequests)
        {
            DnsServers = servers;
            DnsSearchDomains = searchDomains;
            BlockLocalDnsRequests = blockLocalDnsRequests;
        }
    }
}
