/*
 * Represents an HTTP 422 Unprocessable Entity failure with its message and response body.
 */
namespace Shared.Http.Exceptions
{
    public class HttpUnprocessableEntityException : HttpException
    {
        public HttpUnprocessableEntityException(string message, string body) : base(422, message, body)
        {
        }
    }
}
