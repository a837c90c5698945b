/*
 * Represents an HTTP 404 Not Found failure with its message and response body.
 */
namespace Shared.Http.Exceptions
{
    public class HttpNotFoundException : HttpException
    {
        public HttpNotFoundException(string message, string body) : base(404, message, body)
        {
        }
    }
}
