/*
 * Represents an HTTP 502 Bad Gateway failure with its message and response body.
 */
namespace Shared.Http.Exceptions
{
    public class HttpBadGatewayException : HttpException
    {
        public HttpBadGatewayException(string message, string body) : base(502, message, body)
        {
        }
    }
}
