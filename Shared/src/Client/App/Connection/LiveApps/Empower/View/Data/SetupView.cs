/*
 * Builds the SetupDataContract, which carries only the shared setup contract built from the action
 * center. ViewContractParser uses it for any view type other than the connected and login ones.
 */
using Shared.Client.App.Connection.LiveApps.Empower.Outgoing;
using Shared.Client.App.Connection.LiveApps.Empower.Outgoing.Contracts;

namespace Shared.Client.App.Connection.LiveApps.Empower.View.Data
{
    public class SetupView
    {
        private readonly EmpowerActionCenter _empowerActionCenter;

        public SetupView(EmpowerActionCenter empowerActionCenter)
        {
            _empowerActionCenter = empowerActionCenter;
        }

        public SetupDataContract GetContract()
        {
            return new SetupDataContract
            {
                Setup = EmpowerOutgoingContractLogic.CreateSetupContract(_empowerActionCenter),
            };
        }
    }
}
