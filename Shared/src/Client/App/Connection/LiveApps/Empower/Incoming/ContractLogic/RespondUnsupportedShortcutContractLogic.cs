using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming.ContractLogic
{
    /// <summary>
    /// Binds the unsupported-shortcut response to the default user-action handling, which takes
    /// only an action id.
    /// </summary>
    public class RespondUnsupportedShortcutContractLogic : EmpowerDefaultUserActionContractLogic
    {
        public RespondUnsupportedShortcutContractLogic(RespondGenericContract contract) : base(contract)
        {
        }
    }
}
