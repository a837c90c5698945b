using System;
using Shared.Communication.JsonRpc.Interfaces;

namespace Shared.Communication.JsonRpc
{
	/// <summary>
	/// Service for a worker that only sends requests: it offers no methods and ignores errors.
	/// </summary>
	public class NullJsonRpcService : IJsonRpcService
	{
		public void on_error(Int64 code, string message)
		{
		}
	}
}
