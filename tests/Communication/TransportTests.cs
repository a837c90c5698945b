using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization;
using System.Text;
using System.Threading;
using Shared.Client.Logic.Components.Controller;
using Shared.Client.Logic.Components.Controller.Types;
using Shared.Client.Service;
using Shared.Client.Tokens;
using Shared.Communication.Rest.Server.Factory;
using Shared.Communication.Rpc.Fetcher;
using Shared.Http;
using Shared.Http.Exceptions;
using Shared.Openssl;
using Shared.Openssl.Server;
using Shared.Websocket;
using Shared.Websocket.Server;
using Tests.Support;
using Xunit;

namespace Tests.Communication
{
    public class TransportTests
    {
        [DataContract]
        public class Greeting
        {
            [DataMember(Name = "text")]
            public string Text { get; set; }
        }

        private static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        [Fact]
        public void RestFetcherPostsJsonWithHeadersAndMapsErrorStatuses()
        {
            var pki = new TestPki();
            string seenHead = null, seenBody = null;
            var port = pki.StartHttpsServer((head, body) =>
            {
                if (head.StartsWith("GET /missing"))
                {
                    return "HTTP/1.1 404 Not Found\r\nContent-Length: 2\r\n\r\n{}";
                }
                seenHead = head;
                seenBody = body;
                var answer = "{\"text\":\"hello back\"}";
                return $"HTTP/1.1 200 OK\r\ncontent-length: {answer.Length}\r\n\r\n{answer}";
            });
            var fetcher = new MultiFetcherEndpoint(10).GetFetcher(new ControllerUrl(new Uri($"https://127.0.0.1:{port}/")), pki.CaPem,
                new HttpAcceptHeader { Accept = "application/vnd.test+json" });
            using (fetcher)
            {
                fetcher.Connect();
                var reply = fetcher.Fetch<Greeting, Greeting>("POST:/authentication/", new Greeting { Text = "hello" },
                    new object[] { new AuthorizationHeader { Authorization = "Bearer abc" } });

                Assert.Equal("hello back", reply.Text);
                Assert.StartsWith("POST /authentication/ HTTP/1.1", seenHead);
                Assert.Contains("Authorization: Bearer abc", seenHead);
                Assert.Contains("Accept: application/vnd.test+json", seenHead);
                Assert.Equal("{\"text\":\"hello\"}", seenBody);
                Assert.Throws<HttpNotFoundException>(() => fetcher.Fetch<Greeting, object>("GET:/missing", null, null));
            }
        }

        [Fact]
        public void SamlReturnServerHandsOnThePostedResponse()
        {
            var port = FreePort();
            var service = new SamlService(false);
            SamlTokenContract received = null;
            service.OnSamlTokenReceived += token => received = token;
            using (var server = RestServerFactory.CreateWwwFormRestServer(port, service))
            using (var client = new WebClient())
            {
                server.Start();
                client.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
                var page = client.UploadString($"http://127.0.0.1:{port}/", "SAMLResponse=PHNhbWw%2BeDwvc2FtbD4%3D&RelayState=r");

                Assert.Contains("Login received", page);
            }
            Assert.Equal("PHNhbWw+eDwvc2FtbD4=", received.SAMLResponse);
        }

        [Fact]
        public void SamlReturnServerRefusesAnOversizedBody()
        {
            var port = FreePort();
            using (var server = RestServerFactory.CreateWwwFormRestServer(port, new SamlService(false)))
            {
                server.Start();
                var client = new TcpClient("127.0.0.1", port) { ReceiveTimeout = 5000 };
                var stream = client.GetStream();
                var head = Encoding.ASCII.GetBytes("POST / HTTP/1.1\r\nContent-Length: 20000000\r\n\r\n");
                stream.Write(head, 0, head.Length);

                // The server closes the connection instead of waiting for the body.
                Assert.Equal(0, stream.Read(new byte[16], 0, 16));
                client.Close();
            }
        }

        [Fact]
        public void WebsocketClientReadsAHandshakeSplitOverReadsAndTheFrameAfterIt()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            var serverSide = System.Threading.Tasks.Task.Run(() =>
            {
                using (var peer = listener.AcceptTcpClient())
                {
                    var stream = peer.GetStream();
                    var request = new byte[4096];
                    var key = System.Text.RegularExpressions.Regex.Match(Encoding.ASCII.GetString(request, 0, stream.Read(request, 0, request.Length)),
                        "Sec-WebSocket-Key: *(\\S+)").Groups[1].Value;
                    var accept = Convert.ToBase64String(System.Security.Cryptography.SHA1.Create()
                        .ComputeHash(Encoding.ASCII.GetBytes(key + WebsocketClientConnection.ServerGuid)));
                    var first = Encoding.ASCII.GetBytes("HTTP/1.1 101 Switching Protocols\r\nUpgrade: websocket\r\n");
                    stream.Write(first, 0, first.Length);
                    Thread.Sleep(300);
                    var rest = Encoding.ASCII.GetBytes($"Connection: Upgrade\r\nSec-WebSocket-Accept: {accept}\r\n\r\n")
                        .Concat(new byte[] { 0x81, 5 }).Concat(Encoding.ASCII.GetBytes("hello")).ToArray();
                    stream.Write(rest, 0, rest.Length);
                    Thread.Sleep(2000);
                }
            });
            var socket = new SocketCommunication(new Uri($"ws://127.0.0.1:{port}/"), 5, "client");
            socket.Connect();
            var client = new WebsocketClientConnection(socket, "client");

            client.ConnectWebsocket(new Uri($"ws://127.0.0.1:{port}/"));
            Assert.Equal("hello", client.ReadMessage());

            serverSide.Wait();
            client.Dispose();
            listener.Stop();
        }

        [Fact]
        public void WebsocketCarriesTextBothWays()
        {
            var port = FreePort();
            WebsocketServerConnection server = null;
            var accepted = new ManualResetEventSlim();
            var listener = new TcpSocketListener(port, "websocket test");
            listener.OnConnectionOpen += communication =>
            {
                server = new WebsocketServerConnection(communication, "test");
                server.Start();
                accepted.Set();
            };
            listener.Start();
            var socket = new SocketCommunication(new Uri($"ws://127.0.0.1:{port}/"), 5, "client");
            socket.Connect();
            var client = new WebsocketClientConnection(socket, "client");
            client.ConnectWebsocket(new Uri($"ws://127.0.0.1:{port}/"));
            Assert.True(accepted.Wait(5000));

            client.SendMessage("to the server");
            Assert.Equal("to the server", server.ReadMessage());
            server.SendMessage("to the client");
            Assert.Equal("to the client", client.ReadMessage());
            // Over 64 KB the sender splits the text into a text frame and continuation frames.
            var longText = new string('x', 70000) + "end";
            server.SendMessage(longText);
            Assert.Equal(longText, client.ReadMessage());

            client.Dispose();
            server.Dispose();
            listener.Dispose();
        }
    }
}
