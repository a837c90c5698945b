/*
 * Fills a certificate login action with the thumbprint from the incoming contract. Everything else
 * is left to the generic login-action base this class derives from.
 */
using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;
using Shared.Client.Logic.Components.Ui.ProviderActions;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic
{
    public class LoginCertificateContractLogic : EmpowerLoginActionContractLogic<LoginCertificateContract, CertificateLoginAction>
    {
        public LoginCertificateContractLogic(LoginCertificateContract contract) : base(contract)
        {
        }

        protected override void SetLoginActionData(CertificateLoginAction action, LoginCertificateContract contract)
        {
            // The thumbprint is copied as received, with no format check.
            action.SetCertificateThumbprint(contract.Thumbprint);
        }
    }
}
