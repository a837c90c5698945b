/*
 * Wraps a numeric HTTP status, decides whether it counts as success, and maps failure codes to
 * typed exceptions, which HttpConnection throws. Success means 101 or any code from 200 to 299.
 * Every other code, including other 1xx and all 3xx, is a failure.
 */
using Shared.Http.Exceptions;
using Shared.Http.Header;

namespace Shared.Http
{
    public class HttpResponseCode
    {
        public HttpResponseCode(int number)
        {
            Code = number;
        }

        public int Code { get; }
        /// <summary>
        /// 101 counts as success, so a protocol-switch response is returned. 299 succeeds and 300
        /// fails.
        /// </summary>
        public bool IsSuccess => Code == 101 || (Code >= 200 && Code < 300);

        public override string ToString()
        {
            return string.Format("[HttpResponseCode: Code={0}, IsSuccess={1}]", Code, IsSuccess);
        }

        /// <summary>
        /// This returns the exception and does not throw it. Each listed code gets its own type.
        /// Other failure codes, such as 400, 302 or 504, fall through to HttpResponseException,
        /// which also carries this code object and the message.
        /// </summary>
        public HttpException ToException(HttpResponseMessage httpResponseMessage, HttpHeaderDictionary headers, string body)
        {
            switch (Code)
            {
                case 303:
                    // For 303 only, the Location header is passed along as the redirect target.
                    var redirectUrl = headers.Get("Location");
                    return new HttpSeeOtherException(httpResponseMessage.Message, body, redirectUrl);
                case 401:
                    return new HttpUnauthorizedException(httpResponseMessage.Message, body);
                case 402:
                    return new HttpLicenseException(httpResponseMessage.Message, body);
                case 403:
                    return new HttpForbiddenException(httpResponseMessage.Message, body);
                case 404:
                    return new HttpNotFoundException(httpResponseMessage.Message, body);
                case 405:
                    return new HttpNotAllowedException(httpResponseMessage.Message, body);
                case 406:
                    return new HttpNotAcceptableException(httpResponseMessage.Message, body);
                case 409:
                    return new HttpConflictException(httpResponseMessage.Message, body);
                case 412:
                    return new HttpPreconditionFailedException(httpResponseMessage.Message, body);
                case 422:
                    return new HttpUnprocessableEntityException(httpResponseMessage.Message, body);
                case 500:
                    return new HttpInternalServerError(httpResponseMessage.Message, body);
                case 502:
                    return new HttpBadGatewayException(httpResponseMessage.Message, body);
                case 503:
                    return new HttpServiceUnavailableError(httpResponseMessage.Message, body);
                default:
                    return new HttpResponseException(httpResponseMessage.Message, body, this, httpResponseMessage);
            }
        }

        /// <summary>
        /// Checks a raw status number: 401 and 422 give true, and every other code, such as 400,
        /// gives false.
        /// </summary>
        public static bool IsHttpErrorInvalidInput(int statusCode) => statusCode == 401 || statusCode == 422;
    }
}
