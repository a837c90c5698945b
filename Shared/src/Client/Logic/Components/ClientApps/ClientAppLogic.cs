/*
 * Connects action-center events to client-app handling. The constructor builds one ClientAppStore
 * and hands it to both a ClientAppSynchronizer and an AppInteractionHandler, so app state written
 * by one is the state the other works with. Entitlement-token updates seed the synchronizer's
 * initial list. App presses and cancels go to the interaction handler. Each Process pass first
 * synchronizes apps from the current source providers, then synchronizes interactions. Dispose
 * must be called to detach the three event handlers from the ActionCenter.
 */
using Shared.Client.Logic.Components.ClientApps.Interaction;
using Shared.Client.Logic.Components.ClientApps.Interfaces;
using Shared.Client.Logic.Components.ClientApps.Store;
using Shared.Client.Logic.Components.Ui;
using Shared.Debug;
using Shared.Client.Tokens;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Shared.Client.Logic.Components.ClientApps
{
    public class ClientAppLogic : IDisposable
    {
        private readonly IClientAppSourcesProvider _appSourcesProvider;
        private readonly ActionCenter _actionCenter;
        private readonly ClientAppSynchronizer _clientAppSynchronizer;
        private readonly AppInteractionHandler _appInteractionHandler;

        /// <summary>
        /// The store is local to this constructor and is reachable only through the synchronizer
        /// and the interaction handler.
        /// </summary>
        public ClientAppLogic(IClientAppSourcesProvider appSourcesProvider, IUserActionInteractionProvider userActionInteractionProvider, ActionCenter actionCenter)
        {
            _appSourcesProvider = appSourcesProvider;
            _actionCenter = actionCenter;

            ClientAppStore clientAppStore = new ClientAppStore();

            _clientAppSynchronizer = new ClientAppSynchronizer(clientAppStore, _actionCenter);
            _appInteractionHandler = new AppInteractionHandler(clientAppStore, userActionInteractionProvider, actionCenter);

            _actionCenter.OnAppTriggered += HandleOnAppTriggered;
            _actionCenter.OnAppCanceled += HandleOnAppCanceled;
            _actionCenter.OnEntitlementTokenUpdated += HandleOnEntitlementTokenUpdated;
        }

        public void Dispose()
        {
            // Removes exactly the handlers added in the constructor; without this the ActionCenter
            // keeps this instance alive and keeps calling it.
            _actionCenter.OnAppTriggered -= HandleOnAppTriggered;
            _actionCenter.OnAppCanceled -= HandleOnAppCanceled;
            _actionCenter.OnEntitlementTokenUpdated -= HandleOnEntitlementTokenUpdated;
        }

        private void HandleOnAppTriggered(string id)
        {
            // Only InvalidDataException is caught and logged; any other exception from the handler
            // reaches the event raiser.
            try
            {
                _appInteractionHandler.HandleAppPressed(id);
            }
            catch (InvalidDataException e)
            {
                Log.Error($"Could not parse incoming app interaction '{e.Message}' and id '{id}'");
            }
        }

        private void HandleOnAppCanceled()
        {
            _appInteractionHandler.HandleAppCanceled();
        }

        private void HandleOnEntitlementTokenUpdated()
        {
            // Reads the ActionCenter's current SiteEntitlements at the moment the update event
            // fires.
            ParseEntitlementToken(_actionCenter.SiteEntitlements);
        }

        public void ParseEntitlementToken(IEnumerable<SiteEntitlements> entitlementTokens)
        {
            _clientAppSynchronizer.StoreInitialList(entitlementTokens);
        }

        public void Process()
        {
            // Where is lazy, so the null filter runs again each time the synchronizer enumerates
            // the sequence, against the provider list as it is then.
            IEnumerable<IClientAppSourceProvider> validProviders = _appSourcesProvider.ClientAppSourceProviders.Where(provider => provider != null);
            
            _clientAppSynchronizer.SynchronizeApps(validProviders);
            // Runs after app synchronization in every pass, so interactions are processed against
            // the store as updated in the same pass.
            _appInteractionHandler.SynchronizeInteractions();
        }
    }
}
