using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Shared.Base.Stream;
using Shared.Base.Stream.Interfaces;
using Shared.Communication.JsonRpc;
using Shared.Communication.JsonRpc.Interfaces;
using Shared.Communication.JsonRpc.Types;
using Shared.Communication.Rpc;
using Shared.Openssl;
using Shared.Openssl.Server;
using Xunit;

namespace Tests.Communication
{
    public class JsonRpcWorkerTests : IDisposable
    {
        public class TestService : IJsonRpcService
        {
            public readonly ManualResetEventSlim Pinged = new ManualResetEventSlim();
            public readonly ManualResetEventSlim Release = new ManualResetEventSlim();
            public string PingText;

            public void on_error(long code, string message) { }
            public int add(int a, int b) => a + b;
            public string greet(string name, string greeting = "hello") => $"{greeting} {name}";
            public JsonRpcRequestError refuse() => new JsonRpcRequestError { code = -10, message = "refused" };
            [AllowOnlyOnMainConnection] public bool quit() => true;
            public void ping(string text) { PingText = text; Pinged.Set(); }
            public bool hang() { Release.Wait(); return true; }
        }

        private readonly TcpSocketListener _listener;
        private readonly TestService _service = new TestService();
        private readonly JsonRpcWorker _client;
        private JsonRpcWorker _server;

        public JsonRpcWorkerTests()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            var accepted = new ManualResetEventSlim();
            _listener = new TcpSocketListener(port, "test");
            _listener.OnConnectionOpen += communication =>
            {
                _server = new JsonRpcWorker(_service, new TextLineStreamToMessageCommunication(communication), "server");
                _server.Start();
                accepted.Set();
            };
            _listener.Start();

            var socket = new SocketCommunication(new Uri($"tcp://127.0.0.1:{port}"), 5, "client");
            socket.Connect();
            _client = new JsonRpcWorker(new NullJsonRpcService(), new TextLineStreamToMessageCommunication(socket), "client");
            _client.Start();
            Assert.True(accepted.Wait(5000));
        }

        public void Dispose()
        {
            _service.Release.Set();
            _client.Dispose();
            _listener.Dispose();
        }

        [Fact]
        public void RequestsBindPositionalAndNamedParametersAndNotificationsArrive()
        {
            Assert.Equal(5, _client.Request<int>("add", 2, 3));
            Assert.Equal("hello Ann", _client.RequestWithObject<string>("greet", new { name = "Ann" }));
            Assert.Equal("hi Bo", _client.RequestWithObjectTask<string>("greet", new { name = "Bo", greeting = "hi" }).Result);

            _client.NotificationWithObject("ping", "over the line");
            Assert.True(_service.Pinged.Wait(5000));
            Assert.Equal("over the line", _service.PingText);
        }

        [Fact]
        public void ErrorsComeBackAsRpcExceptions()
        {
            var refused = Assert.Throws<RpcException>(() => _client.RequestWithObject<bool>("refuse"));
            Assert.Equal(-10, refused.RpcError.Code);

            var notMain = Assert.Throws<RpcException>(() => _client.RequestWithObject<bool>("quit"));
            Assert.Equal(-32601, notMain.RpcError.Code);

            Assert.Throws<RpcException>(() => _client.RequestWithObject<bool>("no_such_method"));
        }

        [Fact]
        public void LostConnectionFailsPendingRequestAndRaisesDisconnectOnce()
        {
            var disconnects = 0;
            _client.OnDisconnected += () => Interlocked.Increment(ref disconnects);
            var pending = _client.RequestWithObjectTask<bool>("hang", null);

            _server.Dispose();

            var failure = Assert.Throws<AggregateException>(() => pending.Wait(5000));
            Assert.IsType<IOException>(failure.InnerException);
            _client.WaitForDisconnect();
            _client.Dispose();
            Assert.Equal(1, disconnects);
        }
    }
}
