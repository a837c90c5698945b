/*
 * Views the app model can report to subscribers, from setup and login to the connection states.
 */
namespace Shared.Client.App.Connection.LiveApps.Empower.Types
{
    public enum ModelViewType
    {
        Setup,
        Login,
        Connecting,
        Connected,
        Disconnecting,
        NoneConnected,
        PartiallyConnected
    }
}
