/*
 * OTP seed for a RADIUS challenge. It hands the server state and the timeout to the action, and
 * supplies the challenge text for messages that contain the placeholder.
 */
using Shared.Client.Logic.Components.Ui.ProviderActions;

namespace Shared.Client.Logic.Components.UserAction.Types.Otp
{
    public class RadiusChallenge : OtpSeedWithTimeout
    {
        public const string RadiusMessagePlaceholder = "%RADIUS_MESSAGE%";

        /// <summary>
        /// Private, so it is reachable only through ReplaceRadiusMessagePlaceholder.
        /// </summary>
        string ResponseMessage { get; }
        public string State { get; }

        public RadiusChallenge(string responseMessage, string state, int timeout)
        {
            ResponseMessage = responseMessage;
            State = state;
            Timeout = timeout;
        }

        public override void InitializeAction(OtpAction action, OtpRemedyHandler handler)
        {
            action.RadiusState = State;
            action.Timeout = Timeout;
            handler.RequestNewInput(action);
        }

        public override void DefaultActionData(OnBoardingOtpAction action)
        {
        }

        public static string ReplaceRadiusMessagePlaceholder(string message, IOtpSeed seed)
        {
            // "\r\n" is converted first so that one Windows line break becomes a single <br/>; for
            // example, "a\r\nb\nc" gives "a<br/>b<br/>c". A seed that is not a RadiusChallenge, or
            // one with no message, replaces the placeholder with an empty string.
            return message.Replace(RadiusMessagePlaceholder,
                (seed as RadiusChallenge)?.ResponseMessage?.Replace("\r\n", "<br/>").Replace("\n", "<br/>")
                .Replace("\r", "<br/>")
                ?? string.Empty);
        }
    }
}
