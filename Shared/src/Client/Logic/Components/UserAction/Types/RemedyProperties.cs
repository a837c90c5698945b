/*
 * Identifies a remedy by claim suffix, provider id and optional display name; ToString shows the
 * display name under the label EntitlementName.
 */
using System;

namespace Shared.Client.Logic.Components.UserAction.Types
{
    public class RemedyProperties
    {
        public string ClaimSuffix { get; }
        public Guid ProviderId { get; }
        public string DisplayName { get; }

        public RemedyProperties(string claimSuffix, Guid providerId, string displayName = null)
        {
            ClaimSuffix = claimSuffix;
            ProviderId = providerId;
            DisplayName = displayName;
        }

        public RemedyProperties(string claimsSuffix, string providerId, string displayName = null)
        {
            ClaimSuffix = claimsSuffix;
            // A null id becomes Guid.Empty, which UserActionLifeCycleLogic.CreateProviderHandler
            // reads as "use its own identity provider". Any other string must parse as a Guid, or
            // the constructor throws FormatException.
            ProviderId = providerId == null ? Guid.Empty : new Guid(providerId);
            DisplayName = displayName;
        }

        public override string ToString()
        {
            return $"ClaimSuffix {ClaimSuffix}, ProviderId {ProviderId}, EntitlementName {DisplayName}";
        }
    }
}
