/*
 * Wraps the reason text that becomes the message of exceptions built from failure codes.
 */
using System;

namespace Shared.Http
{
    public class HttpResponseMessage
    {
        public HttpResponseMessage(String message)
        {
            Message = message;
        }

        public String Message { get; private set; }
    }

}
