using Shared.Client.Logic.Components.Controller.Types;
using Shared.Client.Logic.Components.Ui.ProviderActions;

namespace Shared.Client.Logic.Components.UserAction
{
    /// <summary>
    /// Shows the controller's message of the day; the user's answer closes it.
    /// </summary>
    public class MOTDHandler : UserActionLifeCycleHandler
    {
        public MOTDHandler(UserActionLifeCycleLogic logic) : base(logic)
        {
        }

        public override void Consume(Interfaces.IConsumable action, Types.ConsumableProperties props)
        {
            if (!(action is MotdConsumable motd))
            {
                return;
            }

            RequestAction(new MessageOfTheDayAction(motd.Message) { ShowFullscreen = motd.ShowFullscreen }, props);
        }

        public override void Process(IUserAction action)
        {
            if (action is MessageOfTheDayAction messageOfTheDayAction)
            {
                Logic.RemoveRequest(messageOfTheDayAction);
                Logic.ReleaseActionIdentifier(messageOfTheDayAction);
            }
        }
    }
}
