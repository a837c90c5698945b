using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic
{
    /// <summary>
    /// Binds the renew-certificate response to the default user-action handling, which takes only
    /// an action id.
    /// </summary>
    public class RespondRenewCertificateContractLogic : EmpowerDefaultUserActionContractLogic
    {
        public RespondRenewCertificateContractLogic(RespondGenericContract contract) : base(contract)
        {
        }
    }
}
