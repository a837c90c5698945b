using Shared.Client.App.Interfaces;

namespace Shared.Client.Logic.Components.Ui.ProviderActions
{
    public class CredentialsLoginAction : AuthenticationLoginAction
    {
        public string Username { get; set; }

        public string Password { get; set; }

        /// <summary>
        /// Sets all fields before submitting, because submission starts processing and observers
        /// may read them immediately.
        /// </summary>
        public void Submit(string username,
            string password,
            bool rememberMe,
            bool gotoSetup = false,
            bool useStoredCredentials = false)
        {
            Username = username;
            Password = password;
            RememberMe = rememberMe;
            UseStoredCredentials = useStoredCredentials;
            SubmitWithLinks(gotoSetup);
        }

        public override void ServiceResponse(IConfiguratorManager configurationManager)
        {
            // Check for stored credentials
            var storedCredentials = configurationManager.GetCredentials();
            // Stored credentials are always submitted with remember-me set. With none stored the
            // empty submission fails as a sign-in without credentials does.
            Submit(storedCredentials?.Username, storedCredentials?.Password, true);
        }
    }
}
