/*
 * Creates a data frame around octets. A random masking key is always generated, and the serializer
 * uses it only when masked is true.
 */
namespace Shared.Websocket
{
    public static class WebsocketFrameConstructor
    {
        public static WebsocketFrame ConstructFrame(WebsocketOpcode opcode, byte[] octets, bool isFinalSegment, bool masked)
        {
            return new WebsocketFrame
            {
                Opcode = opcode,
                IsFin = isFinalSegment,
                Payload = new WebsocketPayload(octets),
                IsMasked = masked,
                MaskingKey = WebsocketHelper.CreateMaskingKey()
            };
        }
    }
}
