/*
 * Three states a client app can be in: available, remedy or blocked.
 */
namespace Shared.Client.Logic.Components.ClientApps.Types
{
    public enum ClientAppStatus
    {
        Available,
        Remedy,
        Blocked
    }
}
