/*
 * Represents an HTTP 405 Method Not Allowed failure with its message and body.
 */
namespace Shared.Http.Exceptions
{
    public class HttpNotAllowedException : HttpException
    {
        public HttpNotAllowedException(string message, string body) : base(405, message, body)
        {
        }
    }
}
