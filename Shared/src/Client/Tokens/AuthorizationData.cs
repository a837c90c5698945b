using System.Collections.Generic;
using Shared.Client.Logic.Components.Controller.Contracts;

namespace Shared.Client.Tokens
{
    /// <summary>
    /// The controller's authorization answer, its entitlement tokens parsed.
    /// </summary>
    public class AuthorizationData
    {
        public List<EntitlementToken> Tokens { get; set; } = new List<EntitlementToken>();
        public List<SiteEntitlements> SiteEntitlements { get; set; } = new List<SiteEntitlements>();
        public List<RingfenceRuleContract> RingfenceRules { get; set; } = new List<RingfenceRuleContract>();
        public bool TamperProofing { get; set; }
        public string ClientUpdateUrl { get; set; }
        public string MessageOfTheDay { get; set; }
    }
}
