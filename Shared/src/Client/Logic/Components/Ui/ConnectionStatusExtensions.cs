/*
 * Extension predicates that sort ConnectionStatus values into a logged-in group and a disconnected
 * group.
 */
namespace Shared.Client.Logic.Components.Ui
{
    public static class ConnectionStatusExtensions
    {
        /// <summary>
        /// Connecting, NoneConnected and PartiallyConnected count as logged in, as does Connected;
        /// any status named in neither method makes both predicates false.
        /// </summary>
        public static bool IsLoggedIn(this ConnectionStatus connectionStatus) => connectionStatus == ConnectionStatus.Connected ||
                   connectionStatus == ConnectionStatus.Connecting ||
                   connectionStatus == ConnectionStatus.NoneConnected ||
                   connectionStatus == ConnectionStatus.PartiallyConnected;

        /// <summary>
        /// Not logged in (Idle); Disconnecting already counts as disconnected.
        /// </summary>
        public static bool IsDisconnected(this ConnectionStatus connectionStatus) => connectionStatus == ConnectionStatus.Idle ||
                   connectionStatus == ConnectionStatus.Disconnecting;
    }
}
