/*
 * Turns a WebsocketFrame into wire bytes in this order: two header bytes, an optional extended
 * length, an optional masking key, then the payload. A null payload is written as an empty one.
 */
using System.Collections.Generic;
using Shared.Websocket.ByteExtensions;

namespace Shared.Websocket
{
    public static class WebsocketFrameSerializer
    {
        public static byte[] SerializeFrame(WebsocketFrame frame)
        {
            var rawData = new List<byte>();
            int payloadLen;
            byte[] extendedPayloadLen;
            var payload = frame.Payload ?? new WebsocketPayload(new byte[0]);
            // Lengths below 126 fit in the 7-bit field. Lengths below 65536 use code 126 plus 2
            // bytes, and longer ones use code 127 plus 8 bytes. A full 65,536-byte fragment from
            // SendWebsocketData therefore takes the 8-byte form.
            if (payload.Data.Length < 126)
            {
                payloadLen = payload.Data.Length;
                extendedPayloadLen = null;
            }
            else if (payload.Data.Length < 65536)
            {
                payloadLen = 126;
                extendedPayloadLen = ((ushort) payload.Data.Length).ToByteArray(ByteOrder.BigEndian);
            }
            else
            {
                payloadLen = 127;
                extendedPayloadLen = ((long) payload.Data.Length).ToByteArray(ByteOrder.BigEndian);
            }

            //we have enough information to serialize header part one
            int part1 = frame.IsFin.ToBit();
            part1 = (part1 << 1) + frame.IsRsv1.ToBit();
            part1 = (part1 << 1) + frame.IsRsv2.ToBit();
            part1 = (part1 << 1) + frame.IsRsv3.ToBit();
            part1 = (part1 << 4) + (byte) frame.Opcode;
            part1 = (part1 << 1) + frame.IsMasked.ToBit();
            part1 = (part1 << 7) + payloadLen;
            rawData.AddRange(((ushort) part1).ToByteArray(ByteOrder.BigEndian));

            //add extended length if set
            if (extendedPayloadLen != null)
            {
                rawData.AddRange(extendedPayloadLen);
            }

            //add masking stuff if masking
            if (frame.IsMasked)
            {
                // The masked branch needs MaskingKey to be set, because the key is written out and
                // also used to XOR the payload.
                rawData.AddRange(frame.MaskingKey);
                //mask data
                var maskedData = new byte[payload.Data.Length];
                WebsocketMasking.MaskPayload(payload.Data, 0, payload.Data.Length, maskedData, 0, frame.MaskingKey);
                
                rawData.AddRange(maskedData);
            }
            //add payload
            else if (payload.Data != null)
            {
                
                rawData.AddRange(payload.Data);
            }

            return rawData.ToArray();
        }
    }
}
