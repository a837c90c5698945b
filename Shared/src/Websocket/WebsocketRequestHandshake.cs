/*
 * Builds the client's HTTP GET upgrade request for url. The Sec-WebSocket-Key is 16 random bytes
 * in Base64, returned through key so the caller can check the server's accept value. The Accept
 * header is added only when acceptHeader is given, and the request target is the URL's path and
 * query.
 */
using Shared.Http.Header;
using System;
using System.Security.Cryptography;

namespace Shared.Websocket
{
    public static class WebsocketRequestHandshake
    {
        public static string GenerateWebsocketRequestHandshake(Uri url, string acceptHeader, out string key)
        {
            var headers = new HttpHeaderDictionary();
            headers.Add("Upgrade", "websocket");
            headers.Add("Host", url.Host);
            headers.Add("Connection", "Upgrade");
            headers.Add("Sec-WebSocket-Version", "13");
            var nonce = new byte[16];
            using (var rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(nonce);
            }
            key = Convert.ToBase64String(nonce);
            headers.Add("Sec-WebSocket-Key", key);
            if (acceptHeader != null)
            {
                headers.Add("Accept", acceptHeader);
            }

            var httpUri = new HttpUri(url.PathAndQuery);
            return HttpRequestHeader.Write(HttpMethod.Get, httpUri, headers);
        }
    }
}
