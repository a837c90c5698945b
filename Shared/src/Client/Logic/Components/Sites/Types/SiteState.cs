/*
 * Three site states: disconnected, connected and up.
 */
namespace Shared.Client.Logic.Components.Sites.Types
{
    public enum SiteState
    {
        Disconnected,
        Connected,
        Up
    }
}
