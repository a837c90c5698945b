/*
 * Accepts connections from a communication server and serves each one on its own task through an
 * HttpServerConnection, which hands requests to the shared executor. Open connections are tracked
 * in a locked list. Dispose stops the listener and then signals every connection still in the list
 * to end. Start only forwards to the listener's Start.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Shared.Base.Stream.Interfaces;
using Shared.Debug;
using Shared.Http.Server.Interfaces;

namespace Shared.Http.Server
{
	public class HttpServer : IDisposable
	{
		private readonly IHttpExecutor _executor;
		private readonly ICommunicationServer _server;
		private readonly List<HttpServerConnection> _connections = new List<HttpServerConnection>(); 

		public HttpServer(ICommunicationServer server, IHttpExecutor executor)
		{
			_server = server;
			_executor = executor;
			server.OnConnectionOpen += Server_OnConnectionOpen;
		}

		public void Start()
		{
			_server.Start();
		}

		public void Dispose()
		{
			_server.Dispose();
			lock (_connections)
			{
				foreach (HttpServerConnection connection in _connections)
				{
					connection.Dispose();
				}
			}
		}

		/// <summary>
		/// The work moves into Task.Run so the event handler returns at once and several
		/// connections can be served in parallel.
		/// </summary>
		private void Server_OnConnectionOpen(ICommunication connection)
		{

			Task.Run(() =>
			         {
				         using (HttpServerConnection httpConnection = new HttpServerConnection(connection,_executor))
				         {
					         Log.Info("A new HTTP connection has been opened to the client.");
					         lock (_connections)
					         {
						         _connections.Add(httpConnection);
					         }
					         try
					         {
						         httpConnection.Process();
					         }
					         finally
					         {
						         // Removal sits in finally, so a connection that ends or throws
						         // leaves the list before using disposes it, and Dispose never
						         // touches a finished connection.
						         lock (_connections)
						         {
							         _connections.Remove(httpConnection);
						         }
					         }
				         }
			         }
			);
		}
	}
}
