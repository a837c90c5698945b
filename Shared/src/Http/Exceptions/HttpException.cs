/*
 * Base for HTTP failure exceptions, holding the status code and body; the protected constructor
 * allows only subclasses to create it.
 */
using System;

namespace Shared.Http.Exceptions
{
    public class HttpException : Exception
    {
        public int StatusCode { get; }
        public string Body { get; }

        protected HttpException(int statusCode, string message, string body) : base(message)
        {
            StatusCode = statusCode;
            Body = body;
        }
    }
}
