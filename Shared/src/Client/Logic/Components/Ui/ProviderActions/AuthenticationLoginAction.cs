/*
 * Login action that also carries the remember-me and stored-credentials choices made at sign-in.
 */
namespace Shared.Client.Logic.Components.Ui.ProviderActions
{
    public abstract class AuthenticationLoginAction : LoginAction, IAuthenticationsAction
    {
        public bool RememberMe { get; set; }
        public bool UseStoredCredentials { get; set; }
    }
}
