/*
 * Groups app shortcuts under a key, such as a site name, and flattens them into one sequence
 * ordered by name. Add replaces the list under an existing key. Merge fills only keys that are
 * still missing, so entries already present take precedence.
 */
using System.Collections.Generic;
using System.Linq;
using Shared.Client.App.Connection.LiveApps.Empower.Types;

namespace Shared.Client.Logic.Components.ClientApps.Types
{
    public class AppShortcutStore
    {
        private Dictionary<string, List<AppShortcut>> SiteAppShortcuts { get; }
        
        public AppShortcutStore()
        {
            SiteAppShortcuts = new Dictionary<string, List<AppShortcut>>();
        }
        

        public IEnumerable<AppShortcut> GetShortcuts()
        {
            var allAppShortcuts = new List<AppShortcut>();
            foreach(var appShortcuts in SiteAppShortcuts.Values){
                allAppShortcuts.AddRange(appShortcuts);
            }

            // Builds a new flattened list on each call. OrderBy is stable, so shortcuts with equal
            // names keep the order in which they were collected.
            return allAppShortcuts.OrderBy(shortcut => shortcut.Name);
        }

        public void Add(string id, List<AppShortcut> shortcuts)
        {
            if (SiteAppShortcuts.ContainsKey(id))
            {
                SiteAppShortcuts.Remove(id);
            }
            
            SiteAppShortcuts.Add(id, shortcuts);
        }

        public void Clear()
        {
            SiteAppShortcuts.Clear();
        }

        public void Merge(AppShortcutStore newStore)
        {
            foreach (var newStoreSiteShortcut in newStore.SiteAppShortcuts)
            {
                var newStoreSiteName = newStoreSiteShortcut.Key;
                if (!SiteAppShortcuts.ContainsKey(newStoreSiteName))
                {
                    // The other store's list object is added as it is, not copied, so both stores
                    // share it.
                    Add(newStoreSiteName, newStoreSiteShortcut.Value);
                }
            }
        }
    }
}
