using Shared.Client.Logic.Components.UserAction.Interfaces;
using Shared.Client.Logic.Components.UserAction.Types;

namespace Shared.Client.Logic.Components.ClientApps.Interfaces
{
    /// <summary>
    /// Holds at most the one user interaction it created; the end listener is told when it finishes
    /// so a new one can be set.
    /// </summary>
    public interface IUserActionInteractionProvider
    {
        /// <summary>
        /// Create a new user action/interaction from scratch.
        /// </summary>
        /// <param name="userActionConsumable">The user action that will be consumed and rendered in the UI layer.</param>
        /// <param name="userActionListener">The user action will call this when done so the provider can set a new user interaction.</param>
        /// <param name="props">Additional configuration for the user action consumable.</param>
        void CreateUserInteraction(IConsumable userActionConsumable, IUserActionEndListener userActionListener, ConsumableProperties props);
        
        /// <summary>
        /// Try to remove an existing user interaction
        /// </summary>
        void TryRemoveExisting();
    }
}
