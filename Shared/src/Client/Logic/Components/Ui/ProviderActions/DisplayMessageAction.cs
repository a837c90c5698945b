/*
 * User action that only shows a message; it is created with no source.
 */
namespace Shared.Client.Logic.Components.Ui.ProviderActions
{
    public class DisplayMessageAction : UserAction
    {
        public DisplayMessageAction(string id, string message) :
            base(id, message, null)
        {
        }

        public override string ToString()
        {
            return $"Message: {Message}";
        }

        public override string Type => "displayMessage";
    }
}
