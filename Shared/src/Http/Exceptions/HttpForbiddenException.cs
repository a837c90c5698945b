/*
 * Represents an HTTP 403 Forbidden failure with its message and response body.
 */
namespace Shared.Http.Exceptions {
    public class HttpForbiddenException : HttpException {
        public HttpForbiddenException(string message, string body) : base(403, message, body) {
        }
    }
}
