/*
 * Holds one WebSocket frame. The parser fills the length, offset and octet-count properties while
 * it reads a header, and the serializer uses only the flags, opcode, masking key and payload.
 */
namespace Shared.Websocket
{
    public class WebsocketFrame
    {
        public bool IsFin { get; set; }
        public bool IsMasked { get; set; }
        public bool IsRsv1 { get; set; }
        public bool IsRsv2 { get; set; }
        public bool IsRsv3 { get; set; }
        public byte[] MaskingKey { get; set; }
        public WebsocketOpcode Opcode { get; set; }
        public WebsocketPayload Payload { get; set; }
        public ulong PayloadLength { get; set; }
        public int PayloadLengthHeaderExtraOctetCount { get; set; }
        public int ExtraHeaderOctetSize { get; set; }
        public int PayloadOffset { get; set; }
    }
}
