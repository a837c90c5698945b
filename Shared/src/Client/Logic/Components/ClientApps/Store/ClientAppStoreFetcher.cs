/*
 * Binds one app Id to the store and looks it up again on every GetClientApp call, so callers
 * always get the current stored version. A missing app throws MissingIdException instead of
 * returning a default value.
 */
using Shared.Client.Logic.Components.ClientApps.Interaction.Exceptions;
using Shared.Client.Logic.Components.ClientApps.Types;

namespace Shared.Client.Logic.Components.ClientApps.Store
{
    public class ClientAppStoreFetcher
    {
        private readonly string _appId;
        private readonly ClientAppStore _clientAppStore;

        public ClientAppStoreFetcher(string appId, ClientAppStore clientAppStore)
        {
            _appId = appId;
            _clientAppStore = clientAppStore;
        }

        public ClientApp GetClientApp()
        {
            if (_clientAppStore.TryGetStoredApp(_appId, out var clientAppStored))
            {
                return clientAppStored.ClientApp;
            }

            throw new MissingIdException("Could not retrieve stored client app with ID '" + _appId + "'");
        }
    }
}
