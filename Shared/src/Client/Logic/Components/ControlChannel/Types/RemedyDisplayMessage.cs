/*
 * Control-channel remedy action of type DisplayMessage carrying a message and an action
 * identifier.
 */
using Shared.Client.Logic.Components.ControlChannel.Interfaces;

namespace Shared.Client.Logic.Components.ControlChannel.Types
{
    public class RemedyDisplayMessage : IRemedyControlChannelAction
    {
        public RemedyDisplayMessage(string message, string actionIdentifier)
        {
            ActionIdentifier = actionIdentifier;
            Message = message;
        }

        public string Message { get; }

        public string ActionIdentifier { get; }

        public ControlChannelType Type => ControlChannelType.DisplayMessage;

        /// <summary>
        /// Only the message appears; the action identifier is left out of the log text.
        /// </summary>
        public override string ToString()
        {
            return $"[RemedyDisplayMessage: Message '{Message}']";
        }
    }
}
