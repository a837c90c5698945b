/*
 * Drives the remedy steps of one client app, one step at a time. Every query re-reads the app from
 * the store through the fetcher. Status and remedy changes therefore show up between steps, and a
 * removed app raises MissingIdException. Each remedy handed to the interaction provider is
 * recorded by its action identifier, so the next call offers the next active remedy not yet shown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Shared.Client.Logic.Components.ClientApps.Interfaces;
using Shared.Client.Logic.Components.ClientApps.Remedies;
using Shared.Client.Logic.Components.ClientApps.Store;
using Shared.Client.Logic.Components.ClientApps.Types;
using Shared.Client.Logic.Components.UserAction.Types;

namespace Shared.Client.Logic.Components.ClientApps.Interaction
{
    public class AppInteraction : IDisposable
    {
        private readonly IUserActionInteractionProvider _userActionInteractionProvider;
        private readonly ClientAppStoreFetcher _clientAppStoreFetcher;
        /// <summary>
        /// Keys are the action identifiers of remedies already presented; only the keys are read.
        /// </summary>
        private readonly Dictionary<string, bool> _usedRemedies;
        private readonly string _displayName;

        public AppInteraction(
            IUserActionInteractionProvider userActionInteractionProvider,
            ClientAppStoreFetcher clientAppStoreFetcher, 
            string displayName)
        {
            _userActionInteractionProvider = userActionInteractionProvider;
            _clientAppStoreFetcher = clientAppStoreFetcher;
            _usedRemedies = new Dictionary<string, bool>();
            _displayName = displayName;
        }

        public void Dispose()
        {
            _userActionInteractionProvider.TryRemoveExisting();
        }
        
        public string GetAppUri()
        {
            return _clientAppStoreFetcher.GetClientApp().Data.Uri;
        }
        
        public string GetAppDisplayName()
        {
            return _clientAppStoreFetcher.GetClientApp().DisplayName;
        }

        public bool InteractionsExists()
        {
            return GetAvailableUserActions().Any();
        }
        
        /// <summary>
        /// An app counts as blocked when its status is Blocked. It also counts as blocked when its
        /// status is Remedy and any of its remedies, active or not, is a display message.
        /// </summary>
        public bool InteractionBlocked()
        {
            var clientApp = _clientAppStoreFetcher.GetClientApp();
            if (clientApp.Status == ClientAppStatus.Blocked)
            {
                return true;
            }

            if (clientApp.Status == ClientAppStatus.Remedy)
            {
                if (clientApp.Remedies.Any(remedy => RemedyType.GetRemedyType(remedy).IsDisplayMessage()))
                {
                    return true;
                }
            }

            return false;
        }

        public void PrepareNextInteraction(IUserActionEndListener userActionEndListener)
        {
            var availableUserActions = GetAvailableUserActions();
            // First throws when nothing is left, so callers check InteractionsExists before
            // calling this.
            var userAction = availableUserActions.First();
            SetupUserActionAppInteraction(userAction, userActionEndListener);
        }
        
        private void SetupUserActionAppInteraction(ClientAppRemedy clientAppRemedy, IUserActionEndListener userActionEndListener)
        {
            // If the remedy type cannot be turned into a consumable, the exception leaves here
            // before the identifier is recorded.
            var consumable = RemedyCreation.CreateConsumable(clientAppRemedy);
            _userActionInteractionProvider
                .CreateUserInteraction(consumable, userActionEndListener, new ConsumableProperties
                {
                    ShowFullscreen = true,
                    DisplayName = _displayName 
                });
            // Recording the identifier drops this remedy from GetAvailableUserActions. Example:
            // with remedies A and B both active, only B remains after A is set up, and the list is
            // empty after B.
            _usedRemedies.Add(clientAppRemedy.Params.ActionIdentifier, true);
        }

        private IEnumerable<ClientAppRemedy> GetAvailableUserActions()
        {
            // The order follows the app's Remedies list, so PrepareNextInteraction takes the first
            // active remedy not yet shown in that order.
            return _clientAppStoreFetcher.GetClientApp().Remedies
                .Where(remedy => remedy.Active && !_usedRemedies.ContainsKey(remedy.Params.ActionIdentifier))
                .ToList();
        }
    }
}
