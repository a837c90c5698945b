using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic
{
    /// <summary>
    /// Binds the SAML renew response to the default user-action handling, which needs only an
    /// action id.
    /// </summary>
    public class RespondRenewSamlContractLogic : EmpowerDefaultUserActionContractLogic
    {
        public RespondRenewSamlContractLogic(RespondGenericContract contract) : base(contract)
        {
        }
    }
}
