/*
 * Control-channel remedy action of type RenewPassword, carrying a message, remedy properties and
 * an action identifier.
 */
using Shared.Client.Logic.Components.ControlChannel.Interfaces;
using Shared.Client.Logic.Components.UserAction.Types;

namespace Shared.Client.Logic.Components.ControlChannel.Types
{
    public class RemedyEnterPassword : IRemedyControlChannelAction
    {
        public ControlChannelType Type => ControlChannelType.RenewPassword;

        public string Message { get; }

        public RemedyProperties RemedyProperties { get; }

        public string ActionIdentifier { get; }

        public RemedyEnterPassword(string message, RemedyProperties remedyProperties, string actionIdentifier)
        {
            Message = message;
            RemedyProperties = remedyProperties;
            ActionIdentifier = actionIdentifier;
        }

        /// <summary>
        /// The action identifier is left out; the properties appear through their own ToString.
        /// </summary>
        public override string ToString()
        {
            return $"[RemedyEnterPassword: Message '{Message}', RemedyProperties '{RemedyProperties}']";
        }
    }
}
