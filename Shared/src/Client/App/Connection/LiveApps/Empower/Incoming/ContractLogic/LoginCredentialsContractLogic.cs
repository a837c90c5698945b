/*
 * Copies the credentials from a login request onto a CredentialsLoginAction, through the data hook
 * of the generic login-action base.
 */
using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;
using Shared.Client.Logic.Components.Ui.ProviderActions;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic
{
    public class LoginCredentialsContractLogic : EmpowerLoginActionContractLogic<LoginCredentialsContract, CredentialsLoginAction>
    {
        public LoginCredentialsContractLogic(LoginCredentialsContract contract) : base(contract)
        {
        }

        protected override void SetLoginActionData(CredentialsLoginAction action, LoginCredentialsContract contract)
        {
            // All four values are assigned as received, with no validation, so an empty username
            // or password reaches the action unchanged.
            action.Username = contract.Username;
            action.Password = contract.Password;
            action.RememberMe = contract.RememberMe;
            action.UseStoredCredentials = contract.UseStoredCredentials;
        }
    }
}
