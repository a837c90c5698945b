/*
 * Merges the app lists of several sources into a shared ClientAppStore and publishes the combined
 * shortcut list on the action center. SynchronizeApps runs only when a source reports a change or
 * StoreInitialList has parsed a new entitlement list. It first prunes stored sources that are no
 * longer offered, then copies in each changed source's list. Last, it rebuilds the shortcuts from
 * the store and adds entitlement shortcuts under keys the live data does not already cover.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Shared.Client.App.Connection.LiveApps.Empower.Types;
using Shared.Client.Logic.Components.ClientApps.Interfaces;
using Shared.Client.Logic.Components.ClientApps.Store;
using Shared.Client.Logic.Components.ClientApps.Types;
using Shared.Client.Logic.Components.Ui.Interfaces;
using Shared.Client.Tokens;
using Shared.Debug;

namespace Shared.Client.Logic.Components.ClientApps
{
    public class ClientAppSynchronizer
    {
        private readonly IActionCenterProvider _actionCenter;
        private readonly ClientAppStore _clientAppStore;

        /// <summary>
        /// Entitlement shortcuts, all marked unavailable, kept as a fallback. Starts empty and is
        /// replaced wholesale by each successful StoreInitialList.
        /// </summary>
        private AppShortcutStore _baseShortcutStore;
        /// <summary>
        /// Forces one synchronization pass after a new entitlement list, even when no source
        /// changed.
        /// </summary>
        private bool _initialListUpdated;
        
        public ClientAppSynchronizer(ClientAppStore clientAppStore, IActionCenterProvider actionCenter)
        {
            _clientAppStore = clientAppStore;
            _actionCenter = actionCenter;
            
            _baseShortcutStore = new AppShortcutStore();
        }

        public void SynchronizeApps(IEnumerable<IClientAppSourceProvider> appSourcesEnumerable)
        {
            var appSources = appSourcesEnumerable.ToList();
            
            // Example: with two unchanged sources and no new entitlement list, this is true and
            // the method returns early. One changed source or a fresh initial list runs the full
            // pass.
            var noChanges = !appSources.Any(provider => provider.SourceChanged) && !_initialListUpdated;
            if (noChanges)
            {
                return;
            }

            _initialListUpdated = false;
            
            SynchronizeSources(appSources);
            UpdateAppList();
        }

        private void SynchronizeSources(List<IClientAppSourceProvider> appSources)
        {
            // Pruning runs before the updates, so a source that drops out of the enumeration loses
            // its stored apps in the same pass.
            _clientAppStore.RemoveUnusedSources(appSources.Select(provider => provider.Id));
            
            foreach (var appSource  in appSources)
            {
                if (appSource != null && appSource.SourceChanged)
                {
                    var clientApps = appSource.ConsumeClientApps();
                    // A changed source with no list leaves whatever the store already holds for
                    // its Id.
                    if (clientApps == null)
                    {
                        Log.Debug("App source '" + appSource.Id + "' is empty");
                        continue;
                    }
                    
                    Log.Info("App source '" + appSource.Id + "' is " + (appSource.IsOnline ? "online" : "offline") 
                                                                       + " " + $"with {clientApps.Count} client {(clientApps.Count > 1 ? "apps" : "app")}" );
                    
                    if (Log.IsDebugEnabled)
                    {
                        Log.Debug("Client apps: [" + string.Join(", ", clientApps.Select(app => "{" + app + "}")) + "]" );
                    }

                    // Consuming cleared the source's flag, so this list is not copied again until
                    // the source changes.
                    _clientAppStore.Update(appSource.Id, appSource.IsOnline, clientApps);
                }
            }  
        }

        public void StoreInitialList(IEnumerable<SiteEntitlements> entitlementTokens)
        {
            try
            {
                // If parsing fails, the previous base store and the flag stay as they were.
                _baseShortcutStore = ParseEntitlementApps(entitlementTokens);
                _initialListUpdated = true;
            }
            catch (Exception e)
            {
                Log.Error("Could not parse apps '" + e.Message + "'");
            }
        }

        /// <summary>
        /// Builds one list per site from the entitlements that carry app shortcut data. The name
        /// falls back from the shortcut's own name to the display name, then to the entitlement
        /// name. A site without any such entitlement still gets an empty list, and a repeated site
        /// name replaces the earlier one.
        /// </summary>
        private static AppShortcutStore ParseEntitlementApps(IEnumerable<SiteEntitlements> siteEntitlements)
        {
            var appShortcutStore = new AppShortcutStore();
            foreach (var site in siteEntitlements)
            {
                var allShortcuts = new List<AppShortcut>();
                foreach (var shortcut in site.Entitlements)
                {
                    var appData = shortcut.AppShortcut;
                    if (appData != null)
                    {
                        allShortcuts.Add(new AppShortcut { 
                            Id = shortcut.Name,
                            Name = appData.Name ?? shortcut.DisplayName ?? shortcut.Name,
                            IconColor = appData.ColorCode,
                            IsAvailable = false
                        });
                    }
                }
                appShortcutStore.Add(site.Name, allShortcuts);
            }
            return appShortcutStore;
        }
        private void UpdateAppList()
        {
            // Merge keeps the entries built from stored apps and adds base entries only for keys
            // missing here, so live data wins over the entitlement list.
            var newShortcutStore = AppShortcut.FromClientApps(_clientAppStore.GetStoredApps());
            
            newShortcutStore.Merge(_baseShortcutStore);
            
            _actionCenter.AppShortcutStore = newShortcutStore;
        }
    }
}
