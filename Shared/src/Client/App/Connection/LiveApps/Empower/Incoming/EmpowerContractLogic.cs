/*
 * Base class for a handler of one incoming contract. The constructor stores the contract, and the
 * public Process passes it to the subclass's abstract Process.
 */
using Shared.Client.App.Connection.LiveApps.Empower.JsonRpc;
using Shared.Client.Logic.Components.Ui.ProviderActions.Types;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming
{
	public abstract class EmpowerContractLogic<TContract>
	{
		private readonly TContract _contract;

		protected abstract EmpowerJsonRpcResult Process(TContract contract, IViewAction viewAction, EmpowerActionCenter empowerActionCenter);

		protected EmpowerContractLogic(TContract contract)
		{
			_contract = contract;
		}

		/// <summary>
		/// The current view action and the action center are supplied on each call, so the handler
		/// acts on whatever view is active at that moment.
		/// </summary>
		public EmpowerJsonRpcResult Process(IViewAction viewAction, EmpowerActionCenter empowerActionCenter)
		{
			return Process(_contract, viewAction, empowerActionCenter);
		}
	}
}
