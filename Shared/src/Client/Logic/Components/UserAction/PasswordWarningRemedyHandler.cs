/*
 * Shows a password-expiration notice. Consume turns a PasswordWarningConsumable into a
 * PasswordExpirationAction carrying its message and expiry, and Process closes the notice when the
 * user responds.
 */
using Shared.Client.Logic.Components.Controller.Types;
using Shared.Client.Logic.Components.Ui.ProviderActions;

namespace Shared.Client.Logic.Components.UserAction
{
    /// <summary>
    /// Password-specific implementations for remedies
    /// </summary>
    public class PasswordWarningRemedyHandler : UserActionLifeCycleHandler
    {
        public PasswordWarningRemedyHandler(UserActionLifeCycleLogic logic) : base(logic)
        {
        }

        public override void Consume(Interfaces.IConsumable blueprint, Types.ConsumableProperties props)
        {
            // Any other consumable is ignored.
            if (!(blueprint is PasswordWarningConsumable passwordWarning))
            {
                return;
            }

            var action = new PasswordExpirationAction(passwordWarning.Message, passwordWarning.Expires);
            RequestAction(action, props);
        }
        

        public override void Process(IUserAction action)
        {
            // The notice needs no validation; any user input simply removes it.
            if (action is PasswordExpirationAction passwordAction)
            {
                Logic.RemoveRequest(passwordAction);
            }
        }
    }
}
