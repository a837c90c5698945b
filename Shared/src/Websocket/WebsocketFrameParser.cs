/*
 * Decodes WebSocket frame headers in two steps. Parse reads only the first two bytes and reports
 * through ExtraHeaderOctetSize how many more header bytes follow. ParseExtended reads those bytes,
 * so it must run once, after that many bytes are available.
 */
using Shared.Websocket.ByteExtensions;
using System;

namespace Shared.Websocket
{
    public static class WebsocketFrameParser
    {
        public static WebsocketFrame Parse(byte[] data)
        {
            var frame = new WebsocketFrame
            {
                PayloadOffset = 2,
                IsFin = (data[0] & 0b10000000) == 0b10000000,
                IsRsv1 = (data[0] & 0b01000000) == 0b01000000,
                IsRsv2 = (data[0] & 0b00100000) == 0b00100000,
                IsRsv3 = (data[0] & 0b00010000) == 0b00010000,
                Opcode = (WebsocketOpcode) (byte) (data[0] & 0b00001111),
                IsMasked = (data[1] & 0b10000000) == 0b10000000
            };
            // The 7-bit length code is kept as PayloadLength for now. Codes 126 and 127 mean the
            // real length follows in 2 or 8 bytes. For example, a second byte of 0xFE means masked
            // with code 126, giving 2 + 4 = 6 extra header bytes.
            byte payloadLength = (byte) (data[1] & 0b01111111);
            frame.PayloadLengthHeaderExtraOctetCount = payloadLength < 126 ? 0 : payloadLength < 127 ? 2 : 8;
            frame.ExtraHeaderOctetSize = frame.PayloadLengthHeaderExtraOctetCount + (frame.IsMasked ? 4 : 0);
            frame.PayloadLength = payloadLength;
            return frame;
        }

        /// <summary>
        /// data must start at the frame's first byte, because reading begins at PayloadOffset 2.
        /// Afterwards PayloadOffset points at the first payload byte, for example 2 + 2 + 4 = 8 for
        /// a masked frame with a 16-bit length.
        /// </summary>
        public static void ParseExtended(ref WebsocketFrame frame, byte[] data)
        {
            if (frame.PayloadLengthHeaderExtraOctetCount > 0)
            {
                var lengthData = new byte[frame.PayloadLengthHeaderExtraOctetCount];
                int start = frame.PayloadOffset;
                Buffer.BlockCopy(data, start, lengthData, 0, frame.PayloadLengthHeaderExtraOctetCount);

                frame.PayloadOffset += frame.PayloadLengthHeaderExtraOctetCount;
                frame.PayloadLength = frame.PayloadLengthHeaderExtraOctetCount == 2
                    ? lengthData.ToUInt16(ByteOrder.BigEndian)
                    : lengthData.ToUInt64(ByteOrder.BigEndian);
            }

            if (frame.IsMasked)
            {
                frame.MaskingKey = new byte[4];
                Array.Copy(data, frame.PayloadOffset, frame.MaskingKey, 0, 4);
                frame.PayloadOffset += 4;
            }
            else
            {
                frame.MaskingKey = null;
            }
        }
    }
}
