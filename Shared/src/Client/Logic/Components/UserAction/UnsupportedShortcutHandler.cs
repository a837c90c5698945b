/*
 * Shows a notice that a shortcut is not supported, naming its source. Consume turns an
 * UnsupportedShortcutConsumable into an UnsupportedShortcutAction, and either user input or
 * deactivation removes the notice.
 */
using Shared.Client.Logic.Components.Controller.Types;
using Shared.Client.Logic.Components.Ui.ProviderActions;

namespace Shared.Client.Logic.Components.UserAction
{
    /// <summary>
    /// Handler for UnsupportedShortcutConsumable messages
    /// </summary>
    public class UnsupportedShortcutHandler : UserActionLifeCycleHandler
    {
        public UnsupportedShortcutHandler(UserActionLifeCycleLogic logic) : base(logic)
        {
        }

        public override void Consume(Interfaces.IConsumable action, Types.ConsumableProperties props)
        {
            if (!(action is UnsupportedShortcutConsumable unsupportedShortcut))
            {
                return;
            }

            var userAction = new UnsupportedShortcutAction(unsupportedShortcut.Source);
            // Deactivation also removes the notice, so it does not stay up once the action is no
            // longer active.
            userAction.OnDeactivate += () =>
                                       {
                                           Logic.RemoveRequest(userAction);
                                       };
            RequestAction(userAction, props);
        }

        
        public override void Process(IUserAction action)
        {
            if (action is UnsupportedShortcutAction unsupportedShortcutAction)
            {
                // User input only dismisses the notice; nothing is validated.
                Logic.RemoveRequest(unsupportedShortcutAction);
            }
        }
    }
}
