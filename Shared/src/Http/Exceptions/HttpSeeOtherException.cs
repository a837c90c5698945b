/*
 * Signals an HTTP 303 See Other response, keeping the redirect Location with the message and body.
 */
namespace Shared.Http.Exceptions
{
    public class HttpSeeOtherException : HttpException
    {
        public string Location { get; }

        public HttpSeeOtherException(string message, string body, string location) : base(303, message, body)
        {
            Location = location;
        }
    }
}
