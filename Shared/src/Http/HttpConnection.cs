/*
 * Sends one HTTP request over an ICommunication stream and blocks until a full response has been
 * parsed. Request holds a lock across the whole write-then-read cycle, so concurrent callers on
 * one connection take turns instead of interleaving bytes or taking each other's response. A
 * failure status is thrown as an exception rather than returned, and disposing the connection
 * disposes the stream.
 */
using Shared.Base.Stream.Interfaces;
using Shared.Debug;
using Shared.Http.Header;
using Shared.Openssl;

namespace Shared.Http
{
    public class HttpConnection : System.IDisposable
    {
        private readonly ICommunication _stream;
        private readonly HttpRequestWriter _writer;
        /// <summary>
        /// One reader is reused for every response on this connection, which works only because
        /// Request serializes callers under _requestLock.
        /// </summary>
        private readonly HttpResponseReader _responseReader = new HttpResponseReader();

        private readonly object _requestLock = new object();

        public HttpConnection(ICommunication communication, HttpHostname hostname)
        {
            _stream = communication;
            _writer = new HttpRequestWriter(communication, hostname);
            Hostname = hostname;
        }

        public void Dispose()
        {
            _stream.Dispose();
        }

        public HttpHostname Hostname { get; private set; }

        private HttpResponse ReadResponse(int extraTimeout = 0)
        {
            _responseReader.CleanUp();
            var waiting = true;
            HttpResponse response = null;
            while (waiting)
            {
                // extraTimeout applies to each Read call, not to the whole loop, so a response
                // arriving in several chunks can wait longer in total.
                var data = _stream.Read(extraTimeout);
                // FeedData returns null until a complete response has arrived.
                response = _responseReader.FeedData(data);
                if (response != null)
                {
                    waiting = false;
                }
            }

            // For example, a 204 is returned and a 404 throws HttpNotFoundException.
            if (!response.Code.IsSuccess)
            {
                throw response.Code.ToException(new HttpResponseMessage(response.CodeText), response.Headers, response.Body);
            }
            return response;
        }

        public HttpResponse Request(HttpMethod method, HttpUri uri, HttpMimeType mimeType, byte[] data, HttpHeaderDictionary dictionary, int extraTimeout = 0)
        {
            lock (_requestLock)
            {
                if (Log.IsDebugEnabled)
                {
                    Log.Debug($"[Request: method {method}, uri {uri}, mimeType {mimeType}]");
                }

                _writer.WriteBinary(method, uri, mimeType, data, dictionary);

                return ReadResponse(extraTimeout);
            }
        }
    }
}
