using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic
{
    /// <summary>
    /// Binds a message response to the default user-action handling, which takes an id-only
    /// contract and sets no data.
    /// </summary>
    public class RespondMessageContractLogic : EmpowerDefaultUserActionContractLogic
    {

        public RespondMessageContractLogic(RespondGenericContract contract) : base(contract)
        {
        }
    }
}
