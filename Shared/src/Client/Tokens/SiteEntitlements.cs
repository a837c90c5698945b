using System;
using System.Collections.Generic;
using Shared.Client.Logic.Components.Controller.Contracts;

namespace Shared.Client.Tokens
{
    /// <summary>
    /// What the user may reach on one site; sorted by site name.
    /// </summary>
    public class SiteEntitlements : IComparable<SiteEntitlements>
    {
        public string Name { get; set; }
        public List<EntitlementContract> Entitlements { get; set; } = new List<EntitlementContract>();

        public int CompareTo(SiteEntitlements other)
        {
            return string.Compare(Name, other?.Name, StringComparison.OrdinalIgnoreCase);
        }
    }
}
