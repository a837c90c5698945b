/*
 * Default handler for responses that carry only an action id. It pairs RespondGenericContract with
 * any IUserAction and sets no data, so each subclass needs only a constructor.
 */
using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;
using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Utilities;
using Shared.Client.Logic.Components.Ui.ProviderActions;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming
{
    public class EmpowerDefaultUserActionContractLogic : EmpowerUserActionContractLogic<RespondGenericContract, IUserAction>
    {
        /// <summary>
        /// The constructor is protected, so only the concrete response handlers create instances.
        /// </summary>
        protected EmpowerDefaultUserActionContractLogic(RespondGenericContract contract) : base(contract)
        {
        }

        protected override void SetActionData(RespondGenericContract contract, IUserAction action)
        {
            // no action data to set at the moment
        }
    }
}
