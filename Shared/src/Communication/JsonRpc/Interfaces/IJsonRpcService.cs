/*
 * JSON-RPC service contract whose on_error receives a 64-bit error code and a message.
 */
using System;

namespace Shared.Communication.JsonRpc.Interfaces
{
	public interface IJsonRpcService
	{
		void on_error(Int64 code, string message);
	}
}
