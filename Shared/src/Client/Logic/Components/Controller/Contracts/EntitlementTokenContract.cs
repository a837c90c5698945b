/*
 * Models an entitlement token received from the controller. It holds id, issue and expiry strings,
 * the linked claims token id, the allocated addresses, the gateway ids and the entitlements. Each
 * entitlement has conditions, network actions and an optional app shortcut. EntitlementContract
 * implements IComparable, so a list of entitlements sorts by name.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Shared.Client.Logic.Components.Controller.Contracts
{
    [DataContract]
    public class EntitlementTokenContract
    {
        [DataMember(Name = "tokenId")]
        public string TokenId { get; set; }
        /// <summary>
        /// Issued and Expires are kept as unparsed strings.
        /// </summary>
        [DataMember(Name = "issued")]
        public string Issued { get; set; }
        [DataMember(Name = "expires")]
        public string Expires { get; set; }
        [DataMember(Name = "claimsTokenId")]
        public string ClaimsTokenId { get; set; }
        /// <summary>
        /// Holds the client's allocated IPv4 and IPv6 addresses as strings.
        /// </summary>
        [DataMember(Name = "allocatedIp")]
        public AllocatedIpContract AllocatedIp { get; set; }
        [DataMember(Name = "gatewayIds")]
        public List<string> GatewayIds { get; set; }
        [DataMember(Name = "entitlements")]
        public List<EntitlementContract> Entitlements { get; set; }
        /// <summary>
        /// Entitlement scripts arrive as one string, not as a list.
        /// </summary>
        [DataMember(Name = "entitlementScripts")]
        public string EntitlementScripts { get; set; }
    }

    /// <summary>
    /// Sorted by name, as the entitlements of a site are shown.
    /// </summary>
    [DataContract]
    public class EntitlementContract : IComparable<EntitlementContract>
    {
        [DataMember(Name = "name")]
        public string Name { get; set; }
        [DataMember(Name = "displayName")]
        public string DisplayName { get; set; }
        /// <summary>
        /// Conditions are plain strings that are not evaluated here.
        /// </summary>
        [DataMember(Name = "conditions")]
        public List<string> Conditions { get; set; }
        [DataMember(Name = "actions")]
        public List<ActionContract> Actions { get; set; }
        [DataMember(Name = "appShortcut")]
        public AppShortcutContract AppShortcut { get; set; }

        /// <summary>
        /// Compares names ordinally, ignoring case, so "alpha" sorts before "Beta". A null other is
        /// compared as a null name, so any non-null name sorts after it.
        /// </summary>
        public int CompareTo(EntitlementContract other)
        {
            return string.Compare(Name, other?.Name, StringComparison.OrdinalIgnoreCase);
        }
    }

    public class AllocatedIpContract
    {
        [DataMember(Name = "v4")]
        public string V4 { get; set; }
        [DataMember(Name = "v6")]
        public string V6 { get; set; }
    }

    /// <summary>
    /// An action carries its type, action and subtype strings, plus the host, port and type lists
    /// it applies to.
    /// </summary>
    public class ActionContract
    {
        [DataMember(Name = "type")]
        public string Type { get; set; }
        [DataMember(Name = "action")]
        public string Action { get; set; }
        [DataMember(Name = "subtype")]
        public string Subtype { get; set; }
        [DataMember(Name = "hosts")]
        public List<string> Hosts { get; set; }
        [DataMember(Name = "ports")]
        public List<string> Ports { get; set; }
        [DataMember(Name = "types")]
        public List<string> Types { get; set; }
    }

    /// <summary>
    /// ColorCode is kept as an integer value.
    /// </summary>
    public class AppShortcutContract
    {
        [DataMember(Name = "name")]
        public string Name { get; set; }
        [DataMember(Name = "url")]
        public string Url { get; set; }
        [DataMember(Name = "colorCode")]
        public int ColorCode { get; set; }
    }
}
