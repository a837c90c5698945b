/*
 * Wraps a response of any status as an exception. StatusCode is taken from the response code's
 * numeric value, and the code and message objects are kept alongside it.
 */
namespace Shared.Http.Exceptions
{
    public class HttpResponseException : HttpException
    {
        public HttpResponseCode ResponseCode { get; }
        public HttpResponseMessage ResponseMessage { get; }

        public HttpResponseException(string message, string body, 
            HttpResponseCode responseCode, HttpResponseMessage responseMessage)
            : base(responseCode.Code, message, body)
        {
            ResponseCode = responseCode;
            ResponseMessage = responseMessage;
        }
    }
}
