using Shared.Client.App.Interfaces;

namespace Stratus.WindowsClient.SettingsManagement
{
    /// <summary>
    /// The user's client always runs; the VPN service's pause has no effect on it.
    /// </summary>
    public class UserPlatformTools : NullPlatformTools
    {
    }
}
