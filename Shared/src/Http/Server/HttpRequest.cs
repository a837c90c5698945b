/*
 * Holds a parsed HTTP request: its method, headers, path and body, all read-only from outside. The
 * headers are copied at construction, so later changes to the caller's dictionary do not reach the
 * request.
 */
using Shared.Http.Header;

namespace Shared.Http.Server
{
	public class HttpRequest
	{
		public HttpRequest(HttpMethod method, HttpHeaderDictionary headers, HttpUri path, string body)
		{
			Method = method;
			Headers = new HttpHeaderDictionary(headers);
			Body = body;
			Path = path;
		}

		public HttpMethod Method { get; private set; }
		public HttpHeaderDictionary Headers { get; private set; }
		public HttpUri Path { get; private set; }
		public string Body { get; private set; }

		public override string ToString()
		{
			return string.Format("[HttpRequest: Method={0}, Headers={1}, Body={2}]", Method, Headers, Body);
		}
	}
}
