/*
 * Carries one site's reported status, with data member names mapping the incoming keys, and
 * derives a SiteState from the Status text.
 */
using System.Runtime.Serialization;

namespace Shared.Client.Logic.Components.Sites.Types {
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1034:NestedTypesShouldNotBeVisible")]
    [DataContract]
    public class SiteStatus {
        [DataMember(Name = "gw-id")] public string GatewayName { get; set; }
        [DataMember(Name = "host")] public string Host { get; set; }
        [DataMember(Name = "ip")] public string Ip { get; set; }
        [DataMember(Name = "status")] public string Status { get; set; }
        [DataMember(Name = "error")] public string Error { get; set; }
        [DataMember(Name = "code")] public int ErrorCode { get; set; }

        [DataMember(Name = "protocol-version")] public int ProtocolVersion { get; set; }

        public SiteState SiteState {
            get {
                // Matching is exact and case-sensitive. Only "up" and "connected" map to their
                // states, so "Up", an unknown word or null all give Disconnected, which SitesLogic
                // skips when processing.
                switch (Status) {
                    case "up":
                        return SiteState.Up;
                    case "connected":
                        return SiteState.Connected;
                    default:
                        return SiteState.Disconnected;
                }
            }
        }

        public override string ToString() {
            return $"GatewayName: {GatewayName}, Host: {Host}, Ip: {Ip}, Status: {Status}, Error: {Error}, ErrorCode: {ErrorCode}, SiteState: {SiteState}";
        }
    }
}
