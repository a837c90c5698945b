/*
 * Wraps a MIME type string that the request writer sends as Content-Type.
 */
using System;

namespace Shared.Http
{
    public class HttpMimeType
    {
        public HttpMimeType(string mimeType)
        {
            this.Mime = mimeType;
        }

        public String Mime { get; private set; }

        public override string ToString()
        {
            return "[Mime: " + Mime + "]";
        }
    }
}
