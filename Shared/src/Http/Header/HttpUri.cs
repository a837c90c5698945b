/*
 * Holds a request path string that is set once at construction; ToString wraps it in brackets.
 */
namespace Shared.Http.Header
{
	public class HttpUri
	{
		public HttpUri(string uri)
		{
			Uri = uri;
		}

		public string Uri { get; private set; }

		public override string ToString()
		{
			return "[Uri: " + Uri + "]";
		}
	}
}
