/*
 * Carries text messages over a byte stream using WebSocket framing. ReadMessage appends each
 * Stream.Read result to a receive buffer and asks ReturnTextIfComplete to take whole frames off
 * its front. A text frame is unmasked and returned, a split text is joined in a separate fragment
 * buffer until its final frame, and ping, pong and close frames are handled along the way. A
 * subclass calls KeepReceived and then StartLogic after its handshake: the first seeds the receive
 * buffer, the second resets the timestamps, marks the connection open and starts an updater.
 * SendMessage refuses to send once nothing has been received for the timeout.
 */
using System;
using System.IO;
using System.Text;
using Shared.Base.Stream.Interfaces;
using Shared.Debug;
using Shared.Websocket.ByteExtensions;

namespace Shared.Websocket
{
    public class WebsocketConnection : ITextMessageCommunication
    {
        /// <summary>
        /// In seconds; SendMessage throws once the last complete frame was taken from the buffer at
        /// least this long ago.
        /// </summary>
        private const float WebsocketReceiveTimeout = 15f;
        private readonly bool _useMasking;
        /// <summary>
        /// The receive buffer holds raw bytes not yet used as frames, and its first byte is always
        /// the start of a frame, because ReadPayload replaces it with a new stream that holds only
        /// the remainder.
        /// </summary>
        MemoryStream _memoryStream = new MemoryStream();
        /// <summary>
        /// Unmasked bytes of a text message whose final frame has not arrived yet.
        /// </summary>
        MemoryStream _textFragments = new MemoryStream();
        private WebsocketConnectionLogicUpdater _updater;
        protected readonly ICommunication Stream;
        private bool _running = true;
        private readonly string _name;

        DateTime _timeSinceLastPacketReceive = DateTime.UtcNow;
        DateTime _timeSinceLastPacketSent = DateTime.UtcNow;
        /// <summary>
        /// The field it reads is set each time a complete frame is taken off the receive buffer,
        /// and when the connection opens.
        /// </summary>
        private double TimeSinceLastPacketReceive => (DateTime.UtcNow - _timeSinceLastPacketReceive).TotalSeconds;

        protected WebsocketStatus Status { get; set; }

        public WebsocketConnection(ICommunication stream, bool useMasking, string name)
        {
            _useMasking = useMasking;
            Status = WebsocketStatus.Closed;
            Stream = stream;
            _name = name;
        }

        private void HandlePing(WebsocketFrame frame)
        {
            Log.Trace("Received ping message");
            WebsocketConnectionTransmit.SendPongMessage(Stream, frame.Payload, _useMasking);
            _timeSinceLastPacketSent = DateTime.UtcNow;
        }

        private static void HandlePong()
        {
            Log.Trace("Received Pong message");
        }

        private void HandleClose(WebsocketFrame frame)
        {
            // Stays 0 when the close frame has no status code; otherwise the code is the first two
            // payload bytes, read big-endian.
            ushort reason = 0;
            if (frame.PayloadLength >= 2)
            {
                reason = frame.Payload.Data.ToUInt16(ByteOrder.BigEndian);
            }

            Log.Trace($"Received close message:{reason}");
            Status = WebsocketStatus.Closed;
            // The exception ends the ReadMessage loop, so the caller sees a peer close as an
            // IOException.
            throw new IOException("Connection closed by peer.");
        }

        private void Close(ushort reason)
        {
            Log.Trace("Send close message");
            WebsocketConnectionTransmit.SendCloseMessage(Stream, reason, _useMasking);
        }

        private static byte[] UnmaskTextIfNeeded(WebsocketFrame frame)
        {
            var rawData = frame.Payload.Data;
            byte[] data = rawData;
            if (frame.IsMasked)
            {
                data = new byte[rawData.Length];
                WebsocketMasking.UnmaskPayload(rawData, 0, rawData.Length, data, 0, frame.MaskingKey);
            }

            return data;
        }

        /// <summary>
        /// Returns false whenever more bytes are needed, checking in three stages: the two base
        /// header bytes, then the extra header bytes those announce, then the payload. Each peek
        /// seeks back to the end so that later writes append. For example, with PayloadOffset 6 and
        /// PayloadLength 10, it needs at least 16 buffered bytes.
        /// </summary>
        private bool IsCompleteFrameAndPayloadReceived(out WebsocketFrame outFrame)
        {
            outFrame = null;
            //read and parse the header
            if (_memoryStream.Length < 2)
            {
                return false;
            }

            var twoBytes = new byte[2];
            _memoryStream.Seek(0, SeekOrigin.Begin);
            _memoryStream.Read(twoBytes, 0, twoBytes.Length);
            _memoryStream.Seek(0, SeekOrigin.End);

            WebsocketFrame frame = WebsocketFrameParser.Parse(twoBytes);
            if (_memoryStream.Length < 2 + frame.ExtraHeaderOctetSize)
            {
                return false;
            }

            int toRead = 2 + frame.ExtraHeaderOctetSize;
            var moreHeader = new byte[toRead];
            _memoryStream.Seek(0, SeekOrigin.Begin);
            _memoryStream.Read(moreHeader, 0, toRead);
            _memoryStream.Seek(0, SeekOrigin.End);
            WebsocketFrameParser.ParseExtended(ref frame, moreHeader);

            // Rejects lengths that would overflow the int casts and the offset sum used here and
            // in ReadPayload.
            if (frame.PayloadLength > (ulong) (int.MaxValue - frame.PayloadOffset))
            {
                throw new IOException("Frame payload too large");
            }

            if (_memoryStream.Length - frame.PayloadOffset < (int) frame.PayloadLength) //now we read the entire frame
            {
                return false;
            }

            outFrame = frame;
            return true;
        }

        private static string OctetsToText(WebsocketFrame frame)
        {
            var rcvBytes = UnmaskTextIfNeeded(frame);
            var rcvStr = Encoding.UTF8.GetString(rcvBytes, 0, rcvBytes.Length);
            return rcvStr;
        }

        private string ReturnTextIfComplete()
        {
            // Loops so that control frames arriving between text frames are consumed without
            // returning.
            while (IsCompleteFrameAndPayloadReceived(out var frame))
            {
                _timeSinceLastPacketReceive = DateTime.UtcNow;
                var payload = ReadPayload(frame);
                
                // The payload taken from the receive buffer replaces whatever the header parse
                // left in the frame.
                frame.Payload = new WebsocketPayload(payload);
                if (frame.Opcode == WebsocketOpcode.Text && frame.IsFin)
                {
                    return OctetsToText(frame);
                }

                // A text longer than one frame comes as a text frame and continuation frames;
                // the final one completes it.
                if (frame.Opcode == WebsocketOpcode.Text || frame.Opcode == WebsocketOpcode.Continuation)
                {
                    var octets = UnmaskTextIfNeeded(frame);
                    _textFragments.Write(octets, 0, octets.Length);
                    if (!frame.IsFin)
                    {
                        continue;
                    }

                    var text = Encoding.UTF8.GetString(_textFragments.ToArray());
                    // A fresh buffer makes sure the next split message starts empty.
                    _textFragments = new MemoryStream();
                    return text;
                }

                HandleNonTextOpcode(frame);
            }

            return null;
        }

        private byte[] ReadPayload(WebsocketFrame frame)
        {
            // For example, with PayloadOffset 2, PayloadLength 5 and 10 buffered bytes, bytes 2 to
            // 6 are the payload and bytes 7 to 9 become the new receive buffer.
            int restStart = (int) frame.PayloadLength + frame.PayloadOffset;
            var payload = new byte[frame.PayloadLength];
            var restBytes = new byte[_memoryStream.Length - restStart];
            _memoryStream.Seek(frame.PayloadOffset, SeekOrigin.Begin);
            _memoryStream.Read(payload, 0, payload.Length); //peel off payload
            _memoryStream.Read(restBytes, 0, restBytes.Length); //peel off rest

            _memoryStream = new MemoryStream();
            _memoryStream.Write(restBytes, 0, restBytes.Length);
            _memoryStream.Flush();
            return payload;
        }

        private void HandleNonTextOpcode(WebsocketFrame frame)
        {
            switch (frame.Opcode)
            {
                case WebsocketOpcode.Ping:
                    HandlePing(frame);
                    break;
                case WebsocketOpcode.Pong:
                    HandlePong();
                    break;
                case WebsocketOpcode.Close:
                    HandleClose(frame);
                    break;
                default:
                    // Any opcode not handled above, binary frames included, ends up here.
                    throw new NotImplementedException($"Can not handle opcode:{frame.Opcode}");
            }
        }

        public void SendMessage(string message)
        {
            if (TimeSinceLastPacketReceive >= WebsocketReceiveTimeout)
            {
                throw new IOException("Timed out");
            }

            _timeSinceLastPacketSent = DateTime.UtcNow;

            if (Log.IsDumpEnabled)
            {
                Log.Dump("-> '"+message+"'");
            }

            byte[] data = Encoding.UTF8.GetBytes(message);
            WebsocketConnectionTransmit.SendWebsocketData(Stream, false, data, _useMasking);
        }

        public string ReadMessage()
        {
            while (_running)
            {
                var msg = ReturnTextIfComplete();
                if (msg != null)
                {
                    if (Log.IsDumpEnabled)
                    {
                        Log.Dump("<- '"+msg+"'");
                    }
                    return msg;
                }

                // Reached only when the buffer holds no complete text message; this blocks on the
                // stream, then the loop parses again.
                var rcvBytes = Stream.Read();
                _memoryStream.Write(rcvBytes, 0, rcvBytes.Length);
                _memoryStream.Flush();
            }


            // Reached only after Dispose has cleared _running.
            return null;
        }

        public void Dispose()
        {
            // The updater and the read loop are stopped first. The close frame with code 1000 is
            // then attempted, and an IOException from that send is swallowed so the stream is
            // still disposed.
            Status = WebsocketStatus.Closed;
            _updater?.Dispose();
            _running = false;
            try
            {
                Close(1000);
            }
            catch (IOException)
            {
            }

            Stream.Dispose();
        }

        protected void KeepReceived(byte[] data)
        {
            // In the shown handshake this runs before StartLogic, while the buffer is still empty.
            _memoryStream.Write(data, 0, data.Length);
        }

        protected void StartLogic()
        {
            // Both timestamps are reset here so that the receive timeout counts from when the
            // connection opens, not from when the object was built.
            _timeSinceLastPacketReceive = DateTime.UtcNow;
            _timeSinceLastPacketSent = DateTime.UtcNow;
            Status = WebsocketStatus.Open;
            var logic = new WebsocketConnectionLogic(Stream, _useMasking);
            _updater = new WebsocketConnectionLogicUpdater(logic, _name);
            _updater.Run();
        }
    }
}
