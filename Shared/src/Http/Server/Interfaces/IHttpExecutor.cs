/*
 * Turns a parsed HttpRequest into the HttpResponse to send back.
 */
namespace Shared.Http.Server.Interfaces
{
	public interface IHttpExecutor
	{
		HttpResponse Execute(HttpRequest request);
	}
}
