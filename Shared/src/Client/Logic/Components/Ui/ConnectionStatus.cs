/*
 * Overall connection status for the UI, including partial and disconnecting states.
 */
namespace Shared.Client.Logic.Components.Ui
{
    public enum ConnectionStatus
    {
        Idle,
        Connecting,
        PartiallyConnected,
        NoneConnected,
        Connected,
        Disconnecting
    }
}
