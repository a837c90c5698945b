/*
 * Carries one password-entry attempt for a remedy. Each factory fills RemedyProperties plus
 * exactly one of password, SAML token or signed certificate data, leaving the other two null.
 * Consumers can therefore tell the sign-in method by which field is set.
 */
using Shared.Client.Logic.Components.Controller.Contracts;

namespace Shared.Client.Logic.Components.UserAction.Types
{
    public class EnterPasswordInfo
    {
        public RemedyProperties RemedyProperties { get; set; }
        public string Password { get; set; }
        public string SamlToken { get; set; }
        public SignedData SignedData { get; set; }

        public static EnterPasswordInfo Credentials(RemedyProperties remedyProperties, string password) =>
            new EnterPasswordInfo {Password = password, RemedyProperties = remedyProperties};

        public static EnterPasswordInfo Saml(RemedyProperties remedyProperties, string samlToken) =>
            new EnterPasswordInfo {SamlToken = samlToken, RemedyProperties = remedyProperties};

        public static EnterPasswordInfo Certificate(RemedyProperties remedyProperties, SignedData signedData) =>
            new EnterPasswordInfo {SignedData = signedData, RemedyProperties = remedyProperties};

        /// <summary>
        /// Prints only the RemedyProperties, so the password, token and signed data stay out of
        /// this text.
        /// </summary>
        public override string ToString()
        {
            return $"[ClaimSuffix: '{RemedyProperties}']";
        }
    }
}
