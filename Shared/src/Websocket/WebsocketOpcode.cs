/*
 * Frame opcodes matching the WebSocket protocol's numbers. Data frames use 0 to 2 and control
 * frames start at 8.
 */
namespace Shared.Websocket
{
	public enum WebsocketOpcode : byte
	{
		Continuation = 0,
		Text = 1,
		Binary = 2,
		Close = 8,
		Ping = 9,
		Pong = 10
	}

}
