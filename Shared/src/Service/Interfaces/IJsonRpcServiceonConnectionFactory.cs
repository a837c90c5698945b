/*
 * Factory that creates an IJsonRpcService for each new connection.
 */
using Shared.Communication.JsonRpc.Interfaces;

namespace Shared.Service.Interfaces
{
	public interface IJsonRpcServiceOnConnectionFactory
	{
		IJsonRpcService CreateService();
	}
}
