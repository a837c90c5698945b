/*
 * Prebuilt results that handlers return. Each error pairs a fixed negative code with a display
 * message taken from resources, and custom-message errors use FunctionErrorReturnCode. Because
 * these are static instances, every caller that returns one shares the same object.
 */
using Shared.Client.Resources;

namespace Shared.Client.App.Connection.LiveApps.Empower.JsonRpc
{
	public static class EmpowerJsonRpcReturnCodes
	{
		public const int FunctionErrorReturnCode = -10; // to differentiate between function error and json rpc error

		/// <summary>
		/// Success carries the value true, so GetResultObject on it yields true.
		/// </summary>
		public static readonly EmpowerJsonRpcResult GeneralSuccess = EmpowerJsonRpcResult.CreateResult(true);
		public static readonly EmpowerJsonRpcResult GeneralError = EmpowerJsonRpcResult.CreateError(-1, DisplayMessages.JsonRpcErrorRequestFailed);
		public static readonly EmpowerJsonRpcResult InternalError = EmpowerJsonRpcResult.CreateError(-2, DisplayMessages.JsonRpcErrorInternalError);
		public static readonly EmpowerJsonRpcResult NotImplementedError = EmpowerJsonRpcResult.CreateError(-3, DisplayMessages.JsonRpcErrorNotImplemented);
		public static readonly EmpowerJsonRpcResult TimeoutError = EmpowerJsonRpcResult.CreateError(-4, DisplayMessages.JsonRpcErrorTimeout);
		/// <summary>
		/// Login handlers return LoginStateInvalid (-101) when the current view is not the expected
		/// login action.
		/// </summary>
		public static readonly EmpowerJsonRpcResult LoginStateInvalid = EmpowerJsonRpcResult.CreateError(-101, DisplayMessages.JsonRpcLoginStateInvalid);

		public static readonly EmpowerJsonRpcResult MimeStateInvalid = EmpowerJsonRpcResult.CreateError(-102, DisplayMessages.JsonRpcMimeStateInvalid);

		public static readonly EmpowerJsonRpcResult BadUriFormatError = EmpowerJsonRpcResult.CreateError(-200, DisplayMessages.JsonRpcBadUriFormat);
		public static readonly EmpowerJsonRpcResult UaRequestNotFoundError = EmpowerJsonRpcResult.CreateError(-2001, DisplayMessages.JsonRpcUaRequestNotFound);
	}
}
