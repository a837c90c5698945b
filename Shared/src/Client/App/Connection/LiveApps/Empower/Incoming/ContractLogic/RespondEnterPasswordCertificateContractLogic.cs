using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic
{
    /// <summary>
    /// Binds the certificate enter-password response to the default user-action handling, which
    /// takes an id-only contract and sets no data.
    /// </summary>
    public class RespondEnterPasswordCertificateContractLogic : EmpowerDefaultUserActionContractLogic
    {
        public RespondEnterPasswordCertificateContractLogic(RespondGenericContract contract) : base(contract)
        {
        }
    }
}
