/*
 * Represents an HTTP 412 Precondition Failed response with its message and response body.
 */
namespace Shared.Http.Exceptions
{
    public class HttpPreconditionFailedException : HttpException
    {
        public HttpPreconditionFailedException(string message, string body) : base(412, message, body)
        {
        }
    }
}
