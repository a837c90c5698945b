using Shared.Client.Logic.Components.ControlChannel.Types;
using Shared.Client.Logic.Components.Ui.ProviderActions;

namespace Shared.Client.Logic.Components.UserAction
{
    /// <summary>
    /// Shows a gateway's message to the user; the user's answer closes it.
    /// </summary>
    public class DisplayMessageRemedyHandler : UserActionLifeCycleHandler
    {
        public DisplayMessageRemedyHandler(UserActionLifeCycleLogic logic) : base(logic)
        {
        }

        public override void Consume(Interfaces.IConsumable action, Types.ConsumableProperties props)
        {
            if (!(action is RemedyDisplayMessage displayMessage))
            {
                return;
            }

            RequestAction(new DisplayMessageAction(displayMessage.ActionIdentifier, displayMessage.Message), props);
        }

        public override void Process(IUserAction action)
        {
            if (action is DisplayMessageAction displayMessageAction)
            {
                ShowSuccessfulFeedback(displayMessageAction);
            }
        }
    }
}
