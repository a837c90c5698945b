/*
 * Front end that incoming calls go through to reach the action center. Logout, shutdown and
 * disconnect are forwarded straight to it, while contract handlers run against its current view
 * action. A handler's result is unwrapped into a plain object, so a thrown exception comes back as
 * the internal error payload instead of escaping to the caller.
 */
using System;
using Shared.Client.App.Connection.LiveApps.Empower.JsonRpc;
using Shared.Client.Logic.Components.Ui;
using Shared.Client.Logic.Components.Ui.ProviderActions.Types;
using Shared.Debug;
using Shared.Utility;

namespace Shared.Client.App.Connection.LiveApps.Empower.Incoming
{
	public class EmpowerIncomingContractLogic : IDisposable
	{
		private readonly EmpowerActionCenter _empowerActionCenter;

		/// <summary>
		/// This is read on every access, so each handler gets the view action that is current when
		/// it runs.
		/// </summary>
		private IViewAction ViewAction => _empowerActionCenter.ViewAction;

		public EmpowerIncomingContractLogic(EmpowerActionCenter empowerActionCenter)
		{
			_empowerActionCenter = empowerActionCenter;
		}

		public void Dispose()
		{
		}

		public void Logout(bool shutdown = false)
		{
			if (shutdown)
			{
				_empowerActionCenter.ShutdownClient();
			}
			else
			{
				_empowerActionCenter.Logout();
			}
		}

		public void Disconnect()
		{
			_empowerActionCenter.Disconnect();
		}

		public object ContractResponse<TContract>(EmpowerContractLogic<TContract> contractLogic)
		{
			return RunContractResponse(contractLogic).GetResultObject();
		}

		private EmpowerJsonRpcResult RunContractResponse<TContract>(EmpowerContractLogic<TContract> contractLogic)
		{
			try
			{
				return contractLogic.Process(ViewAction, _empowerActionCenter);
			}
			catch (Exception ex)
			{
				Log.Warn("Contract could not be validated $'" + ex.Message + "'");
				// Any exception is logged and replaced by the shared InternalError result (code
				// -2); GetResultObject then returns its error object.
				return EmpowerJsonRpcReturnCodes.InternalError;
			}
		}
	}
}
