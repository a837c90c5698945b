/*
 * User action that asks the user to re-enter a credentials password. The remedy details are fixed
 * and the password is filled in later.
 */
using Shared.Client.Logic.Components.UserAction.Types;

namespace Shared.Client.Logic.Components.Ui.ProviderActions
{
    public class EnterPasswordCredentialsAction : UserAction
    {
        public RemedyProperties RemedyProperties { get; }
        public string Password { get; set; }

        /// <summary>
        /// remedyProperties must not be null; its DisplayName is passed to the base as the third
        /// argument.
        /// </summary>
        public EnterPasswordCredentialsAction(string id, string message, RemedyProperties remedyProperties) :
            base(id, message, remedyProperties.DisplayName)
        {
            RemedyProperties = remedyProperties;
        }

        public override string ToString()
        {
            // The password is never written out: it shows as "***" when set, or as empty when null
            // or empty.
            return $"RemedyProperties: {RemedyProperties}, Message: {Message}, Password: {(string.IsNullOrEmpty(Password) ? "" : "***")}";
        }

        public override string Type => "enterPasswordCredentials";
    }
}
