using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic
{
    /// <summary>
    /// Binds the SAML enter-password response to the default user-action handling, which needs only
    /// an action id.
    /// </summary>
    public class RespondEnterPasswordSamlContractLogic : EmpowerDefaultUserActionContractLogic
    {
        public RespondEnterPasswordSamlContractLogic(RespondGenericContract contract) : base(contract)
        {
        }
    }
}
