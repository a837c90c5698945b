/*
 * Represents an HTTP 503 Service Unavailable failure with its message and response body.
 */
namespace Shared.Http.Exceptions
{
    public class HttpServiceUnavailableException : HttpException
    {
        public HttpServiceUnavailableException(string message, string body) : base(503, message, body)
        {
        }
    }
}
