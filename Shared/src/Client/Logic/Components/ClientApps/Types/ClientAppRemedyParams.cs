/*
 * Parameters of a remedy. AppInteraction uses ActionIdentifier to mark the remedy as shown.
 * Message and Properties feed the consumable that RemedyCreation builds.
 */
using Shared.Client.Logic.Components.UserAction.Types;

namespace Shared.Client.Logic.Components.ClientApps.Types
{
    public struct ClientAppRemedyParams
    {
        public string ActionIdentifier { get; }
        public string Message { get; }
        public RemedyProperties Properties { get; }

        public ClientAppRemedyParams(string actionIdentifier, string message, RemedyProperties properties)
        {
            ActionIdentifier = actionIdentifier;
            Message = message;
            Properties = properties;
        }
    }
}
