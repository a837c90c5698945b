using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic
{
    /// <summary>
    /// Binds the message-of-the-day response to the default user-action handling, which takes only
    /// an action id.
    /// </summary>
    public class RespondMotdContractLogic : EmpowerDefaultUserActionContractLogic
    {
        public RespondMotdContractLogic(RespondGenericContract contract) : base(contract)
        {
        }
    }
}
