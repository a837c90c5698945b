/*
 * Keeps the client apps of each source, keyed by source Id. Each app is tagged with its source's
 * online state at the source's last update. Writes and lookups take the same lock, and each update
 * replaces a source's whole collection. Lookups by app Id scan every source in turn.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Shared.Client.Logic.Components.ClientApps.Types;

namespace Shared.Client.Logic.Components.ClientApps.Store
{
    public class ClientAppStore
    {
        private readonly ConcurrentDictionary<string, IEnumerable<StoredClientApp>> _storedSourceClientApps;
        private readonly object _storeLock = new object();

        public ClientAppStore()
        {
            _storedSourceClientApps = new ConcurrentDictionary<string, IEnumerable<StoredClientApp>>();
        }


        public ConcurrentDictionary<string, IEnumerable<StoredClientApp>> GetStoredApps()
        {
            // The lock guards only the return of the reference. Callers then enumerate the live
            // dictionary without it.
            lock (_storeLock)
            {
                return _storedSourceClientApps;
            }
        }
        
        public bool TryGetStoredApp(string appId, out StoredClientApp foundStoredClientApp)
        {
            lock (_storeLock)
            {
                foreach (var storeIdApps in _storedSourceClientApps.Values)
                {
                    foreach (var storedClientApp in storeIdApps)
                    {
                        // The first match wins. If the same app Id appears under two sources,
                        // which one is found depends on dictionary enumeration order.
                        if (storedClientApp.ClientApp.Id == appId)
                        {
                            foundStoredClientApp = storedClientApp;
                            return true;
                        }
                    }
                }

                foundStoredClientApp = default(StoredClientApp);
                return false;
            }
        }
        
        public bool StoredAppExists(string appId)
        {
            return TryGetStoredApp(appId, out var _);
        }

        public void Update(string storeId, bool sourceConnected, IEnumerable<ClientApp> clientAppsEnumerable)
        {
            lock (_storeLock)
            {
                // ToList copies the incoming apps first. Select is deferred, though, so new
                // StoredClientApp values are built each time the stored collection is enumerated.
                var clientAppsStored = clientAppsEnumerable
                    .ToList()
                    .Select(app => new StoredClientApp(sourceConnected, app));
                // Replacing by remove then add keeps at most one entry per source Id.
                if (_storedSourceClientApps.ContainsKey(storeId))
                {
                    _storedSourceClientApps.TryRemove(storeId, out var _);
                }
                _storedSourceClientApps.TryAdd(storeId, clientAppsStored);
            }
        }

        public void RemoveUnusedSources(IEnumerable<string> existingIdsEnumerable)
        {
            lock (_storeLock)
            {
                // Example: with stored sources a, b and c and existing Ids a and c, only b is
                // removed. An empty list removes every source.
                var existingIds = existingIdsEnumerable.ToList();
                var removeIds = new List<string>();
                foreach (var sourceClientApps in _storedSourceClientApps)
                {
                    if (!existingIds.Contains(sourceClientApps.Key))
                    {
                        removeIds.Add(sourceClientApps.Key);
                    }
                }

                foreach (var removeId in removeIds)
                {
                    _storedSourceClientApps.TryRemove(removeId, out var _);
                }
            }
        }
    }
}
