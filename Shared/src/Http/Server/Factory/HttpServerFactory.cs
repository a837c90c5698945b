/*
 * Builds an HttpServer over a TCP socket listener on the given port, wiring in the executor that
 * answers requests.
 */
using Shared.Http.Server.Interfaces;
using Shared.Openssl.Server;

namespace Shared.Http.Server.Factory
{
	public static class HttpServerFactory
	{
		public static HttpServer CreateServer(int port, IHttpExecutor executor, string name = "HttpServer")
		{
			return new HttpServer(new TcpSocketListener(port,name,false),executor);
		}
	}
}
