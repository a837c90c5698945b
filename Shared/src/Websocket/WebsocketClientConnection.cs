/*
 * Opens the client side of a WebSocket over an existing ICommunication. ConnectWebsocket sends the
 * upgrade request and passes the first read to Upgrade. Upgrade keeps feeding reads to an HTTP
 * response reader until a whole response is parsed, then checks the status and the
 * Sec-WebSocket-Accept token. It then hands any leftover bytes, and control, to the base
 * connection. The constructor passes true, so this side masks what it sends.
 */
using System;
using System.IO;
using System.Text;
using Shared.Base.Stream.Interfaces;
using Shared.Debug;
using Shared.Http;
using Shared.Http.Header;
using Shared.Utility.Thread;
using Shared.Websocket.Security;

namespace Shared.Websocket
{
    public class WebsocketClientConnection : WebsocketConnection
    {
        /// <summary>
        /// The handshake key is joined with this value and hashed with SHA-1; the base64 of that
        /// hash is the accept token the server must return.
        /// </summary>
        public const string ServerGuid = "258EAFA5-E914-47DA-95CA-C5AB0DC85B11";

        public WebsocketClientConnection(ICommunication stream, string name) : base(stream, true, name)
        {
        }

        public void ConnectWebsocket(Uri uri, string acceptHeader = null)
        {
            Status = WebsocketStatus.Connecting;
            // The generated key is kept because Upgrade needs it to work out the accept token it
            // expects.
            var request = WebsocketRequestHandshake.GenerateWebsocketRequestHandshake(uri, acceptHeader, out string key);
            byte[] handshakeRequest = Encoding.UTF8.GetBytes(request);

            Stream.Send(handshakeRequest);

            var handshakeResponse = Stream.Read();
            Upgrade(handshakeResponse, key);

        }

        void Upgrade(byte[] handshakeResponse, string secretKey)
        {
            var responseReader = new HttpResponseReader();
            var resp = responseReader.FeedData(handshakeResponse);
            // The response may come over several reads.
            while (resp == null)
            {
                resp = responseReader.FeedData(Stream.Read());
            }

            if (!resp.Code.IsSuccess)
            {
                throw resp.Code.ToException(new HttpResponseMessage(resp.CodeText), resp.Headers, resp.Body);
            }

            var acceptToken = resp.Headers.GetString("Sec-WebSocket-Accept");
            var rightToken = Convert.ToBase64String(Sha1Digest.ComputeHash(Encoding.UTF8.GetBytes(secretKey + ServerGuid)));

            if (acceptToken != rightToken)
            {
                throw new IOException("Websocket handshake error");
            }

            Log.Debug("Handshake successful!");
            // Frames the server sent right after the response may have come in the same read.
            KeepReceived(responseReader.UnreadData());
            StartLogic();
        }
    }
}
