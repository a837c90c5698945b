/*
 * Builds WebSocket control and data frames and writes them to a stream through
 * WebsocketFrameSerializer. When mask is true, each frame gets a fresh random 4-byte key.
 */
using System;
using Shared.Base.Stream.Interfaces;
using Shared.Debug;
using Shared.Websocket.ByteExtensions;

namespace Shared.Websocket
{
    public static class WebsocketConnectionTransmit
    {
        static void SetMask(WebsocketFrame frame)
        {
            frame.IsMasked = true;
            frame.MaskingKey = WebsocketHelper.CreateMaskingKey();
        }

        public static void SendPingMessage(ICommunication stream, bool mask)
        {
            Log.Trace("SendPingMessage");
            var pingFrame = new WebsocketFrame
            {
                Opcode = WebsocketOpcode.Ping,
                IsFin = true
            };
            if (mask)
            {
                SetMask(pingFrame);
            }

            SendWebsocketFrame(stream, pingFrame);
        }

        public static void SendPongMessage(ICommunication stream, WebsocketPayload pingData, bool mask)
        {
            var pongFrame = new WebsocketFrame
            {
                Opcode = WebsocketOpcode.Pong,
                Payload = pingData,
                IsFin = true
            };
            if (mask)
            {
                SetMask(pongFrame);
            }

            SendWebsocketFrame(stream, pongFrame);
        }

        /// <summary>
        /// The close code is sent as two big-endian bytes, so 1000 becomes 0x03 0xE8.
        /// </summary>
        public static void SendCloseMessage(ICommunication stream, ushort reason, bool mask)
        {
            var closeFrame = new WebsocketFrame
            {
                Opcode = WebsocketOpcode.Close,
                IsFin = true,
                Payload = new WebsocketPayload(reason.ToByteArray(ByteOrder.BigEndian))
            };
            if (mask)
            {
                SetMask(closeFrame);
            }
            SendWebsocketFrame(stream, closeFrame);
        }

        /// <summary>
        /// Splits octets into frames of at most 65,536 bytes. The first frame carries the Text or
        /// Binary opcode, later frames use Continuation, and only the last frame has FIN set. For
        /// example, 150,000 bytes are sent as 65,536 bytes with the Binary opcode, 65,536 bytes as
        /// Continuation and 18,928 bytes as final Continuation. An empty array sends no frame at
        /// all.
        /// </summary>
        public static void SendWebsocketData(ICommunication stream, bool isBinary, byte[] octets, bool masked)
        {
            const int WebsocketMaxFrameSize = 65_536;
            WebsocketOpcode opcode = isBinary ? WebsocketOpcode.Binary : WebsocketOpcode.Text; //beginning opcode, later frames use the continuation opcode

            //fragment to max size packets
            var toSend = octets.Length;
            var sentSoFar = 0;
            while (toSend > 0)
            {
                var dataToSend = Math.Min(toSend, WebsocketMaxFrameSize);
                toSend -= dataToSend;
                var data = new byte[dataToSend];
                Array.Copy(octets, sentSoFar, data, 0, dataToSend);
                // toSend has already been reduced, so reaching zero here marks this chunk as the
                // final fragment.
                var frame = WebsocketFrameConstructor.ConstructFrame(opcode, data, toSend == 0, masked);
                sentSoFar += dataToSend;

                opcode = WebsocketOpcode.Continuation;
                SendWebsocketFrame(stream, frame);
            }
        }

        public static void SendWebsocketFrame(ICommunication stream, WebsocketFrame frame)
        {
            var rawData = WebsocketFrameSerializer.SerializeFrame(frame);
            stream.Send(rawData);
        }
    }
}
