/*
 * Control-channel remedy action of type Reason, carrying a message, remedy properties and an
 * action identifier.
 */
using Shared.Client.Logic.Components.ControlChannel.Interfaces;
using Shared.Client.Logic.Components.UserAction.Types;

namespace Shared.Client.Logic.Components.ControlChannel.Types
{
    public class RemedyReason : IRemedyControlChannelAction
    {
        public string Message { get; }

        public RemedyProperties RemedyProperties { get; }

        public string ActionIdentifier { get; }

        public RemedyReason(string message, RemedyProperties remedyProperties, string actionIdentifier)
        {
            Message = message;
            ActionIdentifier = actionIdentifier;
            RemedyProperties = remedyProperties;
        }

        public ControlChannelType Type => ControlChannelType.Reason;

        /// <summary>
        /// The action identifier is left out; the properties appear through their own ToString.
        /// </summary>
        public override string ToString()
        {
            return $"[RemedyReason: Message '{Message}', RemedyProperties '{RemedyProperties}']";
        }
    }
}
