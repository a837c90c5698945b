/*
 * Represents an HTTP 409 Conflict failure with its message and response body.
 */
namespace Shared.Http.Exceptions
{
    public class HttpConflictException : HttpException
    {
        public HttpConflictException(string message, string body) : base(409, message, body)
        {
        }
    }
}
