/*
 * Represents an HTTP 401 Unauthorized failure with its message and response body.
 */
namespace Shared.Http.Exceptions
{
    public class HttpUnauthorizedException : HttpException
    {
        public HttpUnauthorizedException(string message, string body) : base(401, message, body)
        {
        }
    }
}
