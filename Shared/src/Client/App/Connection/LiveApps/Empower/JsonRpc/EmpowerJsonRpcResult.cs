/*
 * Holds one JSON-RPC outcome: either a success with a result value or an error with a code and
 * message. The constructors are private, so every instance comes from the factory methods.
 * GetResultObject returns whichever side was set.
 */
using Shared.Communication.JsonRpc.Types;

namespace Shared.Client.App.Connection.LiveApps.Empower.JsonRpc
{
	public class EmpowerJsonRpcResult
	{
		private readonly JsonRpcResult _jsonResult;
		private readonly JsonRpcRequestError _jsonError;
		private readonly bool _success;

		private EmpowerJsonRpcResult(JsonRpcResult jsonResult)
		{
			_success = true;
			_jsonResult = jsonResult;
		}

		public object GetResultObject()
		{
			// On success this returns the inner result value, not the JsonRpcResult wrapper; on
			// failure it returns the whole error object. For example, CreateResult(true) yields
			// true.
			return ((_success) ? _jsonResult.result : _jsonError);
		}

		private EmpowerJsonRpcResult(JsonRpcRequestError error)
		{
			_success = false;
			_jsonError = error;
		}

		public static EmpowerJsonRpcResult CreateResult(object result)
		{
			return new EmpowerJsonRpcResult(new JsonRpcResult { result = result });
		}

		public static EmpowerJsonRpcResult CreateError(int code, string error)
		{
			return new EmpowerJsonRpcResult(new JsonRpcRequestError { code = code, message = error });
		}

		public static EmpowerJsonRpcResult CreateErrorWithCustomMessage(string error)
		{
			return new EmpowerJsonRpcResult(new JsonRpcRequestError { code = EmpowerJsonRpcReturnCodes.FunctionErrorReturnCode, message = error });
		}
	}
}
