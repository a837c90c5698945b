/*
 * Base class for handlers of contracts aimed at one user action, chosen by the contract's Id. The
 * utilities find and validate that action, and on failure their error result is returned
 * unchanged. Otherwise the subclass copies the contract data into the action, and the submit
 * helper supplies the result.
 */
using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;
using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Utilities;
using Shared.Client.App.Connection.LiveApps.Empower.JsonRpc;
using Shared.Client.Logic.Components.Ui.ProviderActions;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming
{
	public abstract class EmpowerUserActionContractLogic<TContract, TActionType> : EmpowerContractLogic<TContract>
		where TActionType : IUserAction
		where TContract : UserActionContract
	{
		protected abstract void SetActionData(TContract contract, TActionType action);

		protected EmpowerUserActionContractLogic(TContract contract)
			: base(contract)
		{
		}

		protected override EmpowerJsonRpcResult Process(TContract contract, Shared.Client.Logic.Components.Ui.ProviderActions.Types.IViewAction viewAction, EmpowerActionCenter empowerActionCenter)
		{
			// Both the action and any failure result come from ValidateUserAction, which is called
			// with the contract Id and the action center.
			if (!EmpowerUserActionUtilities.ValidateUserAction(contract.Id, empowerActionCenter, out TActionType action, out EmpowerJsonRpcResult result))
			{
				return result;
			}

			SetActionData(contract, action);
			// The action is filled in before the submit helper runs, so the submit sees the
			// contract's data.
			EmpowerUserActionUtilities.ProcessActionSubmit(action, out result);
			return result;
		}
	}
}
