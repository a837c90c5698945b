/*
 * Runs the tap-to-launch flow of the client app list. Pressing an app starts an AppInteraction
 * that walks through its pending remedies. When none are left, the app's URI is launched unless
 * the app is blocked. Only one interaction exists at a time, and a new press or a cancel disposes
 * the old one. The end-of-action callback only raises a flag, and the next step runs on the
 * following SynchronizeInteractions call.
 */
using Shared.Client.Logic.Components.ClientApps.Interaction.Exceptions;
using Shared.Client.Logic.Components.ClientApps.Interfaces;
using Shared.Client.Logic.Components.ClientApps.Store;
using Shared.Client.Logic.Exceptions;

namespace Shared.Client.Logic.Components.ClientApps.Interaction
{
    public class AppInteractionHandler : IUserActionEndListener
    {
        private readonly ClientAppStore _clientAppStore;
        private readonly IUserActionInteractionProvider _userActionInteractionProvider;
        private readonly IAppLauncher _appLauncher;

        /// <summary>
        /// Set by UserActionFinished. Cleared when SynchronizeInteractions acts on it or when the
        /// interaction is disposed.
        /// </summary>
        private bool _processNextInteraction;
        private AppInteraction _existingAppInteraction;

        public AppInteractionHandler(
            ClientAppStore clientAppStore, 
            IUserActionInteractionProvider userActionInteractionProvider,
            IAppLauncher appLauncher)
        {
            _clientAppStore = clientAppStore;
            _userActionInteractionProvider = userActionInteractionProvider;
            _appLauncher = appLauncher;
        }

        public void HandleAppPressed(string appId)
        {
            if (_existingAppInteraction != null)
            {
                DisposeAppInteraction();
            }

            // The old interaction is already disposed at this point, so an unknown Id throws to
            // the caller and leaves no interaction at all.
            if (!_clientAppStore.StoredAppExists(appId))
            {
                throw new MissingIdException("Could not retrieve stored client app with ID '" + appId + "'");
            }

            var appStore = new ClientAppStoreFetcher(appId, _clientAppStore);
            var clientApp = appStore.GetClientApp();
            _existingAppInteraction = new AppInteraction(_userActionInteractionProvider, appStore, clientApp.DisplayName);
            // Example: for an app with one active remedy, that remedy is shown now. The launch
            // waits for UserActionFinished and then the next SynchronizeInteractions.
            NextUserActionInteraction();
        }

        public void HandleAppCanceled()
        {
            _existingAppInteraction?.Dispose();
            _existingAppInteraction = null;
        }
        
        public void SynchronizeInteractions()
        {
            if (!_processNextInteraction)
            {
                return;
            }
            _processNextInteraction = false;
            NextUserActionInteraction();
        }

        private void NextUserActionInteraction()
        {
            if (_existingAppInteraction == null)
            {
                Shared.Debug.Log.Warn("AppShortcut is not available for interaction.");
                return;
            }
            
            try
            {
                // While remedies remain, the interaction stays alive and waits for the user.
                // Otherwise the app is launched or refused, and everything is disposed.
                if (_existingAppInteraction.InteractionsExists())
                {
                    _existingAppInteraction.PrepareNextInteraction(this);
                    return;
                }

                AppInteractionFinished();
            }
            catch (MissingIdException e)
            {
                Shared.Debug.Log.Warn("Failed to prepare user interaction on app with message '" + e.Message + "'");
            }

            // Disposal can safely repeat, since it null-checks and then clears the field.
            DisposeAppInteraction();
        }

        public void UserActionFinished()
        {
            _processNextInteraction = true;
        }

        private void AppInteractionFinished()
        {
            // Read before the block check. If the app has vanished, this throws
            // MissingIdException, which NextUserActionInteraction catches.
            var appUri = _existingAppInteraction.GetAppUri();
            var appDisplayName = _existingAppInteraction.GetAppDisplayName();
            
            if (!_existingAppInteraction.InteractionBlocked())
            {
                try
                {
                    _appLauncher.Launch(appUri, appDisplayName);
                }
                catch (ErrorMessageException e)
                {
                    Shared.Debug.Log.Error("App " + appUri + " crashed unexpectedly. " + e.Message);
                }
            }
            else
            {
                Shared.Debug.Log.Warn("AppShortcut URL was prevented from opening. " + appUri);
            }
            
            DisposeAppInteraction();
        }

        private void DisposeAppInteraction()
        {
            _processNextInteraction = false;
            _existingAppInteraction?.Dispose();
            _existingAppInteraction = null;
        }
    }
}
