/*
 * Performs the server side of the WebSocket opening handshake over an already connected stream.
 * Start reads chunks until a complete HTTP upgrade request is parsed, answers it with a 101
 * response, and then hands control to the base connection's StartLogic, so that method runs only
 * after the handshake bytes are written.
 */
using Shared.Base.Stream.Interfaces;
using Shared.Http.Header;
using System.Text;
using Shared.Http;
using Shared.Http.Server;
using Shared.Websocket.Security;
using System;
using Shared.Debug;

namespace Shared.Websocket.Server
{
    public class WebsocketServerConnection : WebsocketConnection
    {
        public WebsocketServerConnection(ICommunication stream, string name) : base(stream, false, $"{name} Server")
        {
        }

        public void Start()
        {
            //read request
            Status = WebsocketStatus.Open;
            var requestReader = new HttpRequestReader();
            HttpRequest request;
            do
            {
                // HttpRequestReader returns null until it has received a whole request, so the
                // loop keeps feeding chunks to the same reader.
                var bytes = Stream.Read();
                request = requestReader.FeedData(bytes);
            } while (request == null);

            //write response
            SendFakeResponse(request);
            StartLogic();
        }

        /// <summary>
        /// Builds the Sec-WebSocket-Accept value as Base64 of the SHA-1 of the client's key joined
        /// to the fixed WebSocket handshake GUID, then sends the 101 Switching Protocols response
        /// with the upgrade headers.
        /// </summary>
        private void SendFakeResponse(HttpRequest request)
        {
            //create response header
            var string1 = request.Headers.GetString("Sec-WebSocket-Key") + "258EAFA5-E914-47DA-95CA-C5AB0DC85B11";
            var hash = Convert.ToBase64String(Sha1Digest.ComputeHash(Encoding.UTF8.GetBytes(string1)));

            var headers = new HttpHeaderDictionary();
            headers.Add("Connection", "Upgrade");
            headers.Add("Upgrade", "websocket");
            headers.Add("Sec-WebSocket-Accept", hash);

            var response = new HttpResponse(headers, new HttpResponseCode(101), "Switching Protocols\r",
                "",
                "HTTP/1.1");

            HttpResponseWriter.WriteResponse(Stream, response);
        }
    }
}
