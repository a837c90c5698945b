/*
 * Routing settings of a site: the routes to add, the routes to exclude, and a flag for routing
 * based on entitlements.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Shared.Extensions;

namespace Shared.Client.Logic.Components.Controller.Contracts
{
    [DataContract]
    public class RoutingContract
    {
        [DataMember(Name = "routes")]
        public List<string> Routes { get; set; }
        [DataMember(Name = "entitlementBasedRouting")]
        public bool EntitlementBasedRouting { get; set; }

        /// <summary>
        /// ExcludedRoutes is a separate list from Routes.
        /// </summary>
        [DataMember(Name = "excludedRoutes")]
        public List<string> ExcludedRoutes { get; set; }

    }
}
