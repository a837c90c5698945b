/*
 * Launch data of a client app. Uri is what AppInteractionHandler passes to the launcher.
 */
namespace Shared.Client.Logic.Components.ClientApps.Types
{
    public struct ClientAppData
    {
        public string Uri { get; }
        public int Color { get; }

        public ClientAppData(string uri, int color)
        {
            Uri = uri;
            Color = color;
        }
    }
}
