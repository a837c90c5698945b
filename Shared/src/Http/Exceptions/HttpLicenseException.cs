/*
 * Represents an HTTP 402 response (license) with its message and response body.
 */
namespace Shared.Http.Exceptions {
    public class HttpLicenseException : HttpException {
        public HttpLicenseException(string message, string body) : base(402, message, body) {
        }
    }
}
