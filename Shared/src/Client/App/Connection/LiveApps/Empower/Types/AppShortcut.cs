/*
 * Converts stored client apps, grouped by key in a concurrent dictionary, into AppShortcut values
 * collected in an AppShortcutStore. Each group becomes its own list of shortcuts. An app counts as
 * available only when it is connected and its status is not Blocked.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Shared.Client.Logic.Components.ClientApps.Types;

namespace Shared.Client.App.Connection.LiveApps.Empower.Types
{
    public struct AppShortcut
    {
        public string Id;
        public string Name;
        public int IconColor;
        public bool IsAvailable;

        public static AppShortcutStore FromClientApps(ConcurrentDictionary<string, IEnumerable<StoredClientApp>> sourceClientAppsEnumerable)
        {
            var appsStores = new AppShortcutStore();

            foreach (var enumerable in sourceClientAppsEnumerable)
            {
                // Enumerating a ConcurrentDictionary takes no lock, so entries added or removed
                // during this loop may or may not be included.
                appsStores.Add(enumerable.Key, FromClientApp(enumerable.Value));
            }

            return appsStores;
        }

        private static List<AppShortcut> FromClientApp(IEnumerable<StoredClientApp> storedClientApp)
        {
            return storedClientApp.Select(app => new AppShortcut
            {
                Id = app.ClientApp.Id,
                Name = app.ClientApp.DisplayName,
                IconColor = app.ClientApp.Data.Color,
                IsAvailable = IsAppAvailable(app),
            }).ToList();
        }

        private static bool IsAppAvailable(StoredClientApp storedClientApp)
        {
            return storedClientApp.ClientApp.Status != ClientAppStatus.Blocked && storedClientApp.Connected;
        }
    }
}
