/*
 * Display settings, a fullscreen flag and a name, handed to handlers with consumables.
 */
namespace Shared.Client.Logic.Components.UserAction.Types
{
    public class ConsumableProperties
    {
        public bool ShowFullscreen { get; set; }
        public string DisplayName { get; set; }
    }
}
