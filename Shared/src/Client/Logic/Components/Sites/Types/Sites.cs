/*
 * Wraps site statuses keyed by site id; the parameterless constructor starts empty, and the other
 * keeps the caller's dictionary instance itself.
 */
using System.Collections.Generic;

namespace Shared.Client.Logic.Components.Sites.Types {
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1034:NestedTypesShouldNotBeVisible")]
    public class Sites {
        public Dictionary<string, SiteStatus> Statuses { get; }

        public Sites() {
            Statuses = new Dictionary<string, SiteStatus>();
        }

        public Sites(Dictionary<string, SiteStatus> statuses) {
            Statuses = statuses;
        }
    }
}
