/*
 * Routes SAML login requests to a SamlLoginAction through the generic login-action base. The
 * contract has no fields, so the data hook leaves the action unchanged.
 */
using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;
using Shared.Client.Logic.Components.Ui.ProviderActions;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic
{
    public class LoginSamlContractLogic : EmpowerLoginActionContractLogic<LoginSamlContract, SamlLoginAction>
    {
        public LoginSamlContractLogic(LoginSamlContract contract) : base(contract)
        {
        }

        protected override void SetLoginActionData(SamlLoginAction action, LoginSamlContract contract)
        {
            // no action data to set at the moment
        }
    }
}
