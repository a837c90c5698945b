/*
 * Represents an HTTP 500 Internal Server Error with its message and response body.
 */
namespace Shared.Http.Exceptions
{
    public class HttpInternalServerError : HttpException
    {
        public HttpInternalServerError(string message, string body) : base(500, message, body)
        {
        }
    }
}
