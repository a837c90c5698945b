/*
 * Maps a ConnectionStatus to a ModelViewType through one switch, with Idle split further on
 * whether the setup has been created; it holds no state of its own.
 */
using Shared.Client.App.Connection.LiveApps.Empower.Types;
using Shared.Client.Logic.Components.Ui;
using Shared.Client.Logic.Components.Ui.ProviderActions.Types;
using Shared.Client.Logic.Profile;

namespace Shared.Client.App.Connection.LiveApps.Empower.View
{
    public static class ConnectionStatusToViewParser
    {
        public static ModelViewType Parse(ConnectionStatus connectionStatus, Setup setup, IViewAction viewAction)
        {
            switch (connectionStatus)
            {
                case ConnectionStatus.Idle:
                    // For example, Idle with setup.Created false gives Setup, and Idle with it
                    // true gives Login; setup is read only in this case, so a null setup throws
                    // only for Idle.
                    if (!setup.Created)
                        return ModelViewType.Setup;
                    return ModelViewType.Login;
                case ConnectionStatus.Connecting:
                    return ModelViewType.Connecting;
                case ConnectionStatus.Connected:
                    return ModelViewType.Connected;
                case ConnectionStatus.PartiallyConnected:
                    return ModelViewType.PartiallyConnected;
                case ConnectionStatus.NoneConnected:
                    return ModelViewType.NoneConnected;
                case ConnectionStatus.Disconnecting:
                    return ModelViewType.Disconnecting;
                default:
                    // Any other value, including an integer cast to ConnectionStatus outside the
                    // listed members, falls back to Login.
                    return ModelViewType.Login;
            }
        }
    }
}
