/*
 * Base class for login contract handlers that apply a contract only when the current view action
 * is of the expected login action type. A subclass copies the contract into that action, and the
 * base then clears any earlier error messages and submits it. It answers GeneralSuccess, or
 * LoginStateInvalid when any other view is active.
 */
using Shared.Client.App.Connection.LiveApps.Empower.Incoming.Contracts;
using Shared.Client.App.Connection.LiveApps.Empower.JsonRpc;
using Shared.Client.Logic.Components.Ui.ProviderActions;
using Shared.Client.Logic.Components.Ui.ProviderActions.Types;
using Shared.Debug;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming
{
	public abstract class EmpowerLoginActionContractLogic<TContract, TLoginActionType> : EmpowerContractLogic<TContract>
		where TLoginActionType : ILoginAction
		where TContract : LoginContract
	{
		protected abstract void SetLoginActionData(TLoginActionType action, TContract contract);

		protected EmpowerLoginActionContractLogic(TContract contract)
			: base(contract)
		{
		}

		protected override EmpowerJsonRpcResult Process(TContract contract, IViewAction viewAction, EmpowerActionCenter empowerActionCenter)
		{
			if (viewAction is TLoginActionType source)
			{
				// The data is set before errors are cleared and Submit runs, so the submit sees
				// the contract's values.
				SetLoginActionData(source, contract);
				source.RemoveErrorMessages();
				source.Submit();
				return EmpowerJsonRpcReturnCodes.GeneralSuccess;
			}
			Log.Warn($"Invalid state - unable to login with on view '{viewAction}'");
			return EmpowerJsonRpcReturnCodes.LoginStateInvalid;
		}
	}
}
