/*
 * Pairs a client app with its source's online state, as passed to ClientAppStore.Update.
 */
namespace Shared.Client.Logic.Components.ClientApps.Types
{
    public struct StoredClientApp
    {
        public bool Connected { get; }
        public ClientApp ClientApp { get; }
    
        public StoredClientApp(bool connected, ClientApp clientApp)
        {
            Connected = connected;
            ClientApp = clientApp;
        }
    }
}
