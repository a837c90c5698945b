/*
 * Holds a parsed HTTP response behind private setters: headers, status code, reason text, body as
 * a string, and the version, which defaults to HTTP/1.1. The constructor stores a new
 * HttpHeaderDictionary built from the headers it is given, and ToString formats every field except
 * Version for logging.
 */
using Shared.Http.Header;

namespace Shared.Http
{
    public class HttpResponse
    {
        public HttpResponse(HttpHeaderDictionary headers, HttpResponseCode code, string codeText, string body, string version = "HTTP/1.1")
        {
            Code = code;
            Headers = new HttpHeaderDictionary(headers);
            CodeText = codeText;
            Body = body;
            Version = version;
        }

        public string Version { get; private set; }
        public HttpHeaderDictionary Headers { get; private set; }
        public HttpResponseCode Code { get; private set; }
        public string CodeText { get; private set; }
        public string Body { get; private set; }

        public override string ToString()
        {
            return string.Format("[HttpResponse: Headers={0}, Code={1}, CodeText={2}, Payload={3}]", Headers, Code, CodeText, Body);
        }
    }
}
