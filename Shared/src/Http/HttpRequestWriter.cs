/*
 * Serializes an HTTP request into one byte array and sends it with a single Send call. WriteText
 * encodes the text as UTF-8 and hands it to WriteBinary. WriteBinary builds a new header
 * dictionary from the caller's headers and adds Content-Length, Content-Type and keep-alive.
 * HeaderToOctets then adds Host and has HttpRequestHeader format the head, which is encoded as
 * UTF-8.
 */
using System;
using Shared.Base.Stream.Interfaces;
using Shared.Http.Header;

namespace Shared.Http
{
    public class HttpRequestWriter
    {
        private readonly HttpHostname _hostname;
        private readonly ICommunication _stream;

        public HttpRequestWriter(ICommunication communication, HttpHostname hostname)
        {
            _stream = communication;
            _hostname = hostname;
        }

        public void WriteText(HttpMethod method, HttpUri uri, HttpMimeType mimeType, string text, HttpHeaderDictionary dictionary)
        {
            var payloadData = System.Text.Encoding.UTF8.GetBytes(text);
            WriteBinary(method, uri, mimeType, payloadData, dictionary);
        }

        public void WriteBinary(HttpMethod method, HttpUri uri, HttpMimeType mimeType, byte[] payloadData, HttpHeaderDictionary dictionary)
        {
            HttpHeaderDictionary headerAll = new HttpHeaderDictionary(dictionary);
            // The length is a byte count of the encoded payload, not a character count; for
            // example, "é" counts as 2. A null payload throws here.
            headerAll.Add("Content-Length", payloadData.Length);
            headerAll.Add("Content-Type", mimeType.Mime);
            headerAll.Add("Connection", "keep-alive");
            
            var header = HeaderToOctets(method, uri, headerAll);

            // The head and the body are joined into one buffer so the request goes out in a single
            // Send.
            byte[] fullBuffer = new byte[header.Length + payloadData.Length];
            Array.Copy(header, fullBuffer, header.Length);
            Array.Copy(payloadData, 0, fullBuffer, header.Length, payloadData.Length);

            _stream.Send(fullBuffer);
        }

        private byte[] HeaderToOctets(HttpMethod method, HttpUri uri, HttpHeaderDictionary dictionary)
        {
            HttpHeaderDictionary headerAll = new HttpHeaderDictionary(dictionary);
            headerAll.Add("Host", _hostname.HostName);
            var head = HttpRequestHeader.Write(method, uri, headerAll);
            return System.Text.Encoding.UTF8.GetBytes(head);

        }
    }
}
