/*
 * User action for a message of the day; every instance shares the same fixed Id.
 */
namespace Shared.Client.Logic.Components.Ui.ProviderActions
{
    public class MessageOfTheDayAction : UserAction
    {
        /// <summary>
        /// Because the Id is constant, every instance maps to the same key in UserActionToId.
        /// </summary>
        private const string FixedId = "message-of-the-day";

        public MessageOfTheDayAction(string message) :
            base(FixedId, message, null)
        {
        }

        public override string ToString()
        {
            return $"Message: {Message}";
        }

        public override string Type => "messageOfTheDay";
    }
}
