using System.Collections.Generic;
using System.Text;
using Shared.Base.Stream.Interfaces;
using Shared.Http;
using Shared.Http.Header;
using Xunit;

namespace Tests.Http
{
    public class HttpConnectionTests
    {
        /// <summary>A stream that records what is sent and answers reads from a queue of byte blocks.</summary>
        private class ScriptedCommunication : ICommunication
        {
            public readonly Queue<byte[]> Reads = new Queue<byte[]>();
            public readonly List<byte> Sent = new List<byte>();
            public void Send(byte[] data) => Sent.AddRange(data);
            public byte[] Read(int extraTimeout = 0) => Reads.Dequeue();
            public void Connect(string ipAddress = null) { }
            public void Dispose() { }
        }

        private static HttpResponse RequestWith(params string[] blocks)
        {
            var communication = new ScriptedCommunication();
            foreach (var block in blocks)
            {
                communication.Reads.Enqueue(Encoding.UTF8.GetBytes(block));
            }
            var connection = new HttpConnection(communication, new HttpHostname("controller.test"));
            return connection.Request(HttpMethod.Get, new HttpUri("/authorization/"), new HttpMimeType("application/json"), new byte[0], new HttpHeaderDictionary());
        }

        [Fact]
        public void ChunkedResponseSplitAcrossReadsIsJoined()
        {
            var response = RequestWith(
                "HTTP/1.1 200 OK\r\nTransfer-Encoding: chunked\r\n\r\n8\r\n{\"a\":\"b",
                "\"\r\n1\r\n}\r\n0\r\n\r\n");

            Assert.Equal("{\"a\":\"b\"}", response.Body);
        }

        [Fact]
        public void ContentLengthResponseWaitsForWholeBody()
        {
            var response = RequestWith("HTTP/1.1 200 OK\r\nContent-Length: 5\r\n\r\nhel", "lo");

            Assert.Equal("hello", response.Body);
        }

        [Fact]
        public void ReadFailingMidBodyLeavesNextResponseWhole()
        {
            var communication = new ScriptedCommunication();
            communication.Reads.Enqueue(Encoding.UTF8.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: 10\r\n\r\nhel"));
            var connection = new HttpConnection(communication, new HttpHostname("controller.test"));
            // The queue runs dry mid-body, as a read that times out.
            Assert.ThrowsAny<System.Exception>(() => connection.Request(HttpMethod.Get, new HttpUri("/"), new HttpMimeType("application/json"), new byte[0], new HttpHeaderDictionary()));

            communication.Reads.Enqueue(Encoding.UTF8.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: 5\r\n\r\nhello"));
            var response = connection.Request(HttpMethod.Get, new HttpUri("/"), new HttpMimeType("application/json"), new byte[0], new HttpHeaderDictionary());

            Assert.Equal("hello", response.Body);
        }

        [Fact]
        public void HeaderWithMultiByteCharactersKeepsBody()
        {
            var response = RequestWith("HTTP/1.1 200 OK\r\nX-Site: Zürich\r\nContent-Length: 5\r\n\r\nhello");

            Assert.Equal("Zürich", response.Headers.GetString("X-Site"));
            Assert.Equal("hello", response.Body);
        }
    }
}
