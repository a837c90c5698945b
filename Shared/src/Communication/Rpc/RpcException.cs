using System;

namespace Shared.Communication.Rpc
{
	public class RpcError
	{
		public long Code { get; set; }
		public string Message { get; set; }
	}

	/// <summary>
	/// The peer answered a request with an error.
	/// </summary>
	public class RpcException : Exception
	{
		public RpcException(RpcError rpcError) : base($"JSON-RPC error {rpcError.Code}: {rpcError.Message}")
		{
			RpcError = rpcError;
		}

		public RpcError RpcError { get; }
	}
}
