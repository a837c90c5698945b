/*
 * Launches an app given its URI and a source string.
 */
namespace Shared.Client.Logic.Components.ClientApps.Interfaces
{
    public interface IAppLauncher
    {
        void Launch(string uri, string source);
    }
}
