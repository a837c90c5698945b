/*
 * Turns a client app remedy into the consumable object that the user action layer shows. The
 * remedy's type string is parsed with RemedyType and matched against four known kinds. Each kind
 * maps to its own remedy class, built from the remedy's parameters. Any other type is refused with
 * an exception.
 */
using System.IO;
using Shared.Client.Logic.Components.ControlChannel.Types;
using Shared.Client.Logic.Components.ClientApps.Types;
using Shared.Client.Logic.Components.UserAction.Interfaces;

namespace Shared.Client.Logic.Components.ClientApps.Remedies
{
    public static class RemedyCreation
    {
        public static IConsumable CreateConsumable(ClientAppRemedy clientAppRemedy)
        {
            var appRemedyParams = clientAppRemedy.Params;
            var remedyType = RemedyType.GetRemedyType(clientAppRemedy.Type);
            // Equals compares Value, so the new instance returned by each static property still
            // matches the parsed one.
            if (remedyType.Equals(RemedyType.DisplayMessage))
            {
                return CreateDisplayMessage(appRemedyParams);
            }
            if (remedyType.Equals(RemedyType.Otp))
            {
                return CreateOtp(appRemedyParams);
            }
            if (remedyType.Equals(RemedyType.Reason))
            {
                return CreateReason(appRemedyParams);
            }
            if (remedyType.Equals(RemedyType.Password))
            {
                return PasswordAuthentication(appRemedyParams);
            }
            
            // Unknown types end here, including a null type string. AppInteraction lets this
            // exception propagate before it marks the remedy as used.
            throw new InvalidDataException("Could not parse remedy type '" + clientAppRemedy.Type + "'");
        }

        private static RemedyDisplayMessage CreateDisplayMessage(ClientAppRemedyParams appRemedyParams)
        {
            // A display message carries only its text and action identifier; the other kinds also
            // receive the remedy properties.
            return new RemedyDisplayMessage(
                appRemedyParams.Message,
                appRemedyParams.ActionIdentifier);
        }

        private static RemedyOtp CreateOtp(ClientAppRemedyParams appRemedyParams)
        {
            return new RemedyOtp(
                appRemedyParams.Message,
                appRemedyParams.Properties,
                appRemedyParams.ActionIdentifier);
        }

        private static RemedyReason CreateReason(ClientAppRemedyParams appRemedyParams)
        {
            return new RemedyReason(
                appRemedyParams.Message,
                appRemedyParams.Properties,
                appRemedyParams.ActionIdentifier);
        }

        private static RemedyEnterPassword PasswordAuthentication(ClientAppRemedyParams appRemedyParams)
        {
            return new RemedyEnterPassword(
                appRemedyParams.Message,
                appRemedyParams.Properties,
                appRemedyParams.ActionIdentifier);
        }
    }
}
