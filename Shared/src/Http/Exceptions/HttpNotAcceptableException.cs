/*
 * Represents an HTTP 406 Not Acceptable failure with its message and response body.
 */
namespace Shared.Http.Exceptions
{
    public class HttpNotAcceptableException : HttpException
    {
        public HttpNotAcceptableException(string message, string body) : base(406, message, body)
        {
        }
    }
}
