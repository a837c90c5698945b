/*
 * Wraps frame payload bytes. The string constructor encodes as UTF-8 and turns null into an empty
 * payload.
 */
using System.Text;

namespace Shared.Websocket
{
    public class WebsocketPayload
    {
        public byte[] Data { get; }

        public WebsocketPayload(byte[] data)
        {
            Data = data;
        }
        public WebsocketPayload(string data) : this(Encoding.UTF8.GetBytes(data ?? string.Empty))
        {
        }
    }
}
