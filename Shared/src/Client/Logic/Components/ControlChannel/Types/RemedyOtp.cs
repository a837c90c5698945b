/*
 * Control-channel remedy action of type Otp, carrying a message, remedy properties and an action
 * identifier.
 */
using Shared.Client.Logic.Components.ControlChannel.Interfaces;
using Shared.Client.Logic.Components.UserAction.Types;

namespace Shared.Client.Logic.Components.ControlChannel.Types
{
    public class RemedyOtp : IRemedyControlChannelAction
    {
        public ControlChannelType Type => ControlChannelType.Otp;
        public string Message { get; }
        public RemedyProperties RemedyProperties { get; }
        public string ActionIdentifier { get; }

        public RemedyOtp(string message, RemedyProperties remedyProperties, string actionIdentifier)
        {
            ActionIdentifier = actionIdentifier;
            RemedyProperties = remedyProperties;
            Message = message;
        }

        /// <summary>
        /// The action identifier is left out; the properties appear through their own ToString.
        /// </summary>
        public override string ToString()
        {
            return $"[RemedyOtp: Message '{Message}', RemedyProperties '{RemedyProperties}']";
        }
    }
}
