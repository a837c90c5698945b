/*
 * Contract for a disposable RPC channel that is begun with Start. A notification expects no reply,
 * Request returns its typed result directly, and RequestWithObjectTask returns a Task with an
 * optional timeout. OnDisconnected fires when the link drops.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Threading.Tasks;

namespace Shared.Communication.Rpc.Interfaces
{
	public delegate void DisconnectedDelegate();
	public interface IRpcCommunication : IDisposable
	{
		void Start();

		void NotificationWithObject(string method, object parameters);

		T Request<T>(string method, params object[] parameters);

		Task<T> RequestWithObjectTask<T>(string method, object parameters, int? timeout = null);

		event DisconnectedDelegate OnDisconnected;
	}
}
