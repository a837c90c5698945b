/*
 * An IConsumable that reports a shortcut as unsupported, keeping its source string.
 */
using Shared.Client.Logic.Components.UserAction.Interfaces;

namespace Shared.Client.Logic.Components.Controller.Types
{
    /// <summary>
    /// Unsupported shortcut consumable
    /// </summary>
    public class UnsupportedShortcutConsumable : IConsumable
    {
        public UnsupportedShortcutConsumable(string source)
        {
            Source = source;
        }

        public string Source { get; }
    }
}
